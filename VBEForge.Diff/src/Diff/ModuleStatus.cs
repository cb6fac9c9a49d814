/*
 * Outcome of one module's comparison, from identical through excluded.
 */
namespace VBEForge.Diff.Diff
{
    /// <summary>モジュールどうしの比較の状態です。</summary>
    public enum ModuleStatus
    {
        Same,
        Modified,
        KindMismatch,
        LeftOnly,
        RightOnly,
        Excluded
    }
}
