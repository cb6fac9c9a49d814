/*
 * Whether the comparison target is a folder or another project.
 */
namespace VBEForge.Diff.Diff
{
    /// <summary>比較先の種類です。</summary>
    public enum DiffTargetKind
    {
        Folder,
        Project
    }
}
