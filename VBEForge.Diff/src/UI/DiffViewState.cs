/*
 * Mutable view settings handed to the module dialog. The dialog writes SideBySide when the user
 * switches layout, so the caller's instance keeps the latest choice.
 */
namespace VBEForge.Diff.UI
{
    /// <summary>モジュール差分ダイアログの表示状態。</summary>
    public sealed class DiffViewState
    {
        public DiffViewState(bool showDifferencesOnly, bool sideBySide)
        {
            ShowDifferencesOnly = showDifferencesOnly;
            SideBySide = sideBySide;
        }

        /// <summary>一覧に、内容が同じモジュールを含めない。</summary>
        public bool ShowDifferencesOnly { get; set; }

        /// <summary>左右に並べて表示する（ダイアログで切り替えると更新される）。</summary>
        public bool SideBySide { get; set; }
    }
}
