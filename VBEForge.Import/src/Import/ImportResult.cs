/*
 * Records the outcome of each executed plan item and derives the totals used in the log and the
 * final report. Skipped items are stored with Succeeded false but are not counted as failures, so
 * SkippedCount and FailedCount never overlap. The per-action counts include only items that
 * succeeded.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VBEForge.Import.Import;

/// <summary>1件の取り込み結果。</summary>
public sealed class ImportItemResult
{
    public ImportItemResult(ImportPlanItem planItem, bool succeeded, string? message = null, Exception? error = null)
    {
        PlanItem = planItem;
        Succeeded = succeeded;
        Message = message;
        Error = error;
    }

    public ImportPlanItem PlanItem { get; }

    /// <summary>実行できたかどうか。「処理しない」は実行していないので false になる。</summary>
    public bool Succeeded { get; }

    /// <summary>括弧書きで併記する補足（名前の変更、取り込めなかった理由など）。無ければ null。</summary>
    public string? Message { get; }

    /// <summary>
    /// The caught exception when execution failed; null for successes and skips.
    /// </summary>
    public Exception? Error { get; }

    /// <summary>実行を試みて失敗した件だけを「失敗」として数えます。</summary>
    public bool Failed => !Succeeded && PlanItem.Action != ImportAction.Skip;
}

/// <summary>取り込み全体の結果。</summary>
public sealed class ImportResult
{
    private readonly List<ImportItemResult> _items = new();

    public ImportResult(string projectName, string sourceDirectory)
    {
        ProjectName = projectName;
        SourceDirectory = sourceDirectory;
    }

    public string ProjectName { get; }

    /// <summary>結果の報告に出す取り込み元。</summary>
    public string SourceDirectory { get; }

    /// <summary>
    /// Exposes the live list read-only; entries arrive only through Add, in the order the importer
    /// runs them.
    /// </summary>
    public IReadOnlyList<ImportItemResult> Items => _items;

    public int AddedCount => CountSucceeded(ImportAction.Add);
    public int ReplacedCount => CountSucceeded(ImportAction.Replace);
    public int DocumentsUpdatedCount => CountSucceeded(ImportAction.UpdateDocument);
    public int SucceededCount => _items.Count(item => item.Succeeded);
    /// <summary>
    /// Counts by planned action, so items the user deselected are included here as well.
    /// </summary>
    public int SkippedCount => _items.Count(item => item.PlanItem.Action == ImportAction.Skip);
    public int FailedCount => _items.Count(item => item.Failed);

    public void Add(ImportItemResult item) => _items.Add(item);

    private int CountSucceeded(ImportAction action) =>
        _items.Count(item => item.Succeeded && item.PlanItem.Action == action);
}
