/*
 * Holds the planned action for each scanned file and counts those actions. WithSelection returns a
 * new plan and leaves this one unchanged. Candidates the user did not choose stay in the new plan
 * as skips with a fixed reason, so they still appear in the results.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VBEForge.Import.Import;

public sealed class ImportPlan
{
    public const string NotSelectedReason = "取り込み対象から外しました";

    public ImportPlan(IReadOnlyList<ImportPlanItem> items)
    {
        Items = items;
    }

    public IReadOnlyList<ImportPlanItem> Items { get; }

    public int AddCount => Count(ImportAction.Add);

    public int ReplaceCount => Count(ImportAction.Replace);

    public int UpdateDocumentCount => Count(ImportAction.UpdateDocument);

    public int SkipCount => Count(ImportAction.Skip);

    public bool HasWork => Items.Any(item => item.Action != ImportAction.Skip);

    /// <summary>取り込み対象の候補から、指定したものだけを残した新しい計画を作ります。</summary>
    public ImportPlan WithSelection(IEnumerable<ImportPlanItem> selected)
    {
        if (selected is null) throw new ArgumentNullException(nameof(selected));
        var chosen = new HashSet<ImportPlanItem>(selected);
        // Items keep their original order. An item that was already skipped is passed through as
        // is, so its own reason is kept rather than replaced by NotSelectedReason.
        var items = Items.Select(item => item.Action == ImportAction.Skip || chosen.Contains(item)
            ? item
            : new ImportPlanItem(item.File, ImportAction.Skip, NotSelectedReason)).ToList();
        return new ImportPlan(items);
    }

    private int Count(ImportAction action) => Items.Count(item => item.Action == action);
}
