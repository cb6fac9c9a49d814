/*
 * Product name and description as constants that the add-in's COM-related constants reuse.
 */
namespace VBEForge.Diff
{
    /// <summary>製品の表記です。COM 属性から参照できる定数にしています。</summary>
    public static class DiffProductInfo
    {
        public const string ProductName = "VBE Forge Diff";
        public const string Description = "VBAプロジェクトのソースを、フォルダや別のプロジェクトと比較します。";
    }
}
