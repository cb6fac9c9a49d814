/*
 * Holds the user's import options and a plan row that pairs a source file with the action chosen
 * for it.
 */
namespace VBEForge.Import.Import;

/// <summary>
/// 取り込みオプション。
/// </summary>
public sealed class ImportOptions
{
    /// <summary>
    /// Rejects null, empty or whitespace-only paths with ArgumentException. Document modules are
    /// included unless the caller passes false.
    /// </summary>
    public ImportOptions(string sourceDirectory, bool includeDocumentModules = true)
    {
        if (string.IsNullOrWhiteSpace(sourceDirectory))
        {
            throw new System.ArgumentException("取り込み元フォルダが指定されていません。", nameof(sourceDirectory));
        }

        SourceDirectory = sourceDirectory;
        IncludeDocumentModules = includeDocumentModules;
    }

    public string SourceDirectory { get; }

    /// <summary>
    /// ドキュメントモジュールのコードも取り込むか。
    /// </summary>
    public bool IncludeDocumentModules { get; }
}

/// <summary>
/// 取り込み計画の1行（ファイルと処理）。
/// </summary>
public sealed class ImportPlanItem
{
    /// <summary>
    /// Reason may be null; the plan list then shows an empty cell.
    /// </summary>
    public ImportPlanItem(SourceFile file, ImportAction action, string? reason = null)
    {
        File = file;
        Action = action;
        Reason = reason;
    }

    public SourceFile File { get; }

    public ImportAction Action { get; }

    /// <summary>
    /// 「スキップ」とした理由など、計画の確認画面の備考欄に表示する説明。
    /// </summary>
    public string? Reason { get; }
}
