/*
 * Holds the export feature's display name and description, which the add-in's menu uses.
 */
namespace VBEForge.Export
{
    // メニューなどに表示する機能名。専用Add-inのアセンブリに属する。
    public static class ExportProductInfo
    {
        public const string ProductName = "VBE Forge Export";
        public const string Description = "VBAプロジェクト内のオブジェクトを一括エクスポートします。";
    }
}
