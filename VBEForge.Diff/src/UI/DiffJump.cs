/*
 * Carries the module name and left-side line number of the row the user activated;
 * DiffViewDialog.Show returns it.
 */
namespace VBEForge.Diff.UI
{
    /// <summary>差分ダイアログが行えるのは、現在のプロジェクト（Left）側のジャンプだけ。</summary>
    public sealed class DiffJump
    {
        public DiffJump(string moduleName, int lineNumber)
        {
            ModuleName = moduleName;
            LineNumber = lineNumber;
        }

        public string ModuleName { get; }
        public int LineNumber { get; }
    }
}
