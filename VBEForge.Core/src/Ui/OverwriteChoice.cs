/*
 * Five overwrite choices: overwrite or skip, once or for all, and cancel.
 */
namespace VBEForge.Core.Ui
{
    public enum OverwriteChoice
    {
        Overwrite,
        OverwriteAll,
        Skip,
        SkipAll,
        Cancel
    }
}
