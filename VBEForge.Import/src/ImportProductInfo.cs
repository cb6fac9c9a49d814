/*
 * Holds the product name used as the title of import messages, and a description text.
 */
namespace VBEForge.Import;

public static class ImportProductInfo
{
    public const string ProductName = "VBE Forge Import";
    public const string Description = "フォルダ内のVBAソースファイルをVBAプロジェクトへ一括インポートします。";
}
