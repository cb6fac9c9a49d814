/*
 * Outcome of exporting one item: success, skip, empty skip, or failure.
 */
namespace VBEForge.Export.Export
{
    public enum ExportItemStatus
    {
        Succeeded,
        Skipped,
        SkippedEmpty,
        Failed
    }
}
