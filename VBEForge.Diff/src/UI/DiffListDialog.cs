/*
 * Shows the per-module comparison result as a modal table and lets the user open one module's diff
 * or save all diffs to one file. Reload fills the rows from DiffResult and tags each row with its
 * ModuleComparison. The differences-only checkbox writes into the shared DiffViewState and
 * reloads. Activating a row, or pressing the show button, hands that comparison to DiffViewDialog,
 * and a jump returned from there closes the list and becomes Show's return value.
 */
using System;
using System.IO;
using System.Linq;
using System.Drawing;
using System.Text;
using VBEForge.Diff.Diff;
using System.Windows.Forms;
using VBEForge.Core.Ui;
using VBEForge.Core.Logging;
using System.Collections.Generic;

namespace VBEForge.Diff.UI
{
    public static class DiffListDialog
    {
        /// <summary>
        /// Returns null when the list is closed without a jump from the module view. A null logger
        /// is replaced by NullLogger.Instance, so the form never has to check for null. Jump is
        /// read before the using block disposes the form.
        /// </summary>
        public static DiffJump Show(DiffResult result, DiffViewState state, ILogger logger = null)
        {
            using (ListForm form = new ListForm(result, state, logger ?? NullLogger.Instance))
            {
                form.ShowDialog();
                return form.Jump;
            }
        }

        // 一覧の要約。
        internal static string Summary(DiffResult result)
        {
            // When AllSame is set, only the count of identical modules is given.
            if (result.AllSame)
            {
                return string.Format("違いはありません。（同一 {0} 件）", result.Count(ModuleStatus.Same));
            }
            // The five main counts always appear in this order with zeros included, so 2 changed
            // and 8 identical modules still list the three zero counts between them.
            List<string> parts = new List<string>
            {
                string.Format("変更あり {0}", result.Count(ModuleStatus.Modified)),
                string.Format("種別が異なる {0}", result.Count(ModuleStatus.KindMismatch)),
                string.Format("現在のみ {0}", result.Count(ModuleStatus.LeftOnly)),
                string.Format("相手のみ {0}", result.Count(ModuleStatus.RightOnly)),
                string.Format("同一 {0}", result.Count(ModuleStatus.Same)),
            };
            // The excluded count is added as a sixth part only when it is above zero.
            int excluded = result.Count(ModuleStatus.Excluded);
            if (excluded > 0)
            {
                parts.Add(string.Format("比較しない {0}", excluded));
            }
            return string.Join("　", parts);
        }

        private sealed class ListForm : Form
        {
            /// <summary>
            /// The layout is designed for a 15-pixel font, and the width is scaled by the actual
            /// font height. For example, a 20-pixel font gives 720 × 20 / 15 = 960 pixels.
            /// </summary>
            private const int BaseContentWidth = 720;
            private const float BaseFontHeight = 15f;
            /// <summary>
            /// Number of data rows the list is sized to show before it scrolls.
            /// </summary>
            private const int VisibleRows = 14;

            private readonly DiffResult _result;
            private readonly DiffViewState _state;
            private readonly ILogger _logger;
            private readonly ListView _list;
            private readonly CheckBox _differencesOnlyBox;
            private readonly Button _show;
            /// <summary>
            /// Scaled content width. It is used for the layout column, the minimum client width and
            /// the stretch of the last list column.
            /// </summary>
            private readonly int _listWidthPx;

            internal ListForm(DiffResult result, DiffViewState state, ILogger logger)
            {
                _result = result;
                _state = state;
                _logger = logger;
                Text = DiffProductInfo.ProductName;
                FormBorderStyle = FormBorderStyle.FixedDialog;
                StartPosition = FormStartPosition.CenterScreen;
                MinimizeBox = false;
                MaximizeBox = false;
                ShowInTaskbar = false;
                AutoScaleMode = AutoScaleMode.Font;
                Padding = new Padding(14);
                _listWidthPx = (int)Math.Round(BaseContentWidth * (Font.Height / BaseFontHeight));

                TableLayoutPanel root = new TableLayoutPanel { ColumnCount = 1, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink };
                root.Location = new Point(Padding.Left, Padding.Top);
                root.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, _listWidthPx));
                root.Controls.Add(NewLabel("現在: " + result.LeftName, 2));
                root.Controls.Add(NewLabel("比較相手: " + result.RightName, 10));
                Label summary = NewLabel(DiffListDialog.Summary(result), 8);
                Font bold = new Font(Font, FontStyle.Bold);
                summary.Font = bold;
                // The bold font is created here, so it is disposed with the label.
                summary.Disposed += delegate { bold.Dispose(); };
                root.Controls.Add(summary);

                _differencesOnlyBox = new CheckBox
                {
                    AutoSize = true,
                    Checked = state.ShowDifferencesOnly,
                    Margin = new Padding(0, 0, 0, 6),
                    Text = "差分があるものだけ表示",
                };
                // Writes the choice back to the shared state, so a later list built from the same
                // state starts with the same setting. It then rebuilds the rows.
                _differencesOnlyBox.CheckedChanged += delegate
                {
                    _state.ShowDifferencesOnly = _differencesOnlyBox.Checked;
                    Reload();
                };
                root.Controls.Add(_differencesOnlyBox);

                // Height covers VisibleRows rows plus one for the header, with each row estimated
                // as the font height plus 6 pixels.
                _list = new ListView
                {
                    Anchor = AnchorStyles.Left | AnchorStyles.Right,
                    FullRowSelect = true,
                    GridLines = true,
                    HeaderStyle = ColumnHeaderStyle.Nonclickable,
                    Height = (Font.Height + 6) * (VisibleRows + 1),
                    HideSelection = false,
                    Margin = new Padding(0, 0, 0, 10),
                    MultiSelect = false,
                    View = View.Details,
                };
                _list.Columns.Add("状態");
                _list.Columns.Add("モジュール名");
                _list.Columns.Add("種別");
                // Width -2 sizes these columns to their headers for now. FitColumns overwrites
                // every width after each reload.
                _list.Columns.Add("追加", -2, HorizontalAlignment.Right);
                _list.Columns.Add("削除", -2, HorizontalAlignment.Right);
                _list.Columns.Add("備考");
                // ItemActivate fires on double-click or Enter and takes the same path as the show
                // button.
                _list.ItemActivate += delegate { ShowSelected(); };
                _list.SelectedIndexChanged += delegate { UpdateButtons(); };
                root.Controls.Add(_list);

                Label hint = NewLabel("比較はプロジェクトもファイルも変更しません。" + Environment.NewLine + "行をダブルクリックすると、そのモジュールの差分を表示します。", 14);
                hint.ForeColor = SystemColors.GrayText;
                root.Controls.Add(hint);

                _show = NewButton("差分を表示", 110);
                _show.Click += delegate { ShowSelected(); };
                Button save = NewButton("すべて保存...", 110);
                // Disabled when AllSame is set, and never re-enabled here.
                save.Enabled = !result.AllSame;
                save.Click += delegate { SaveAll(); };
                Button close = NewButton("閉じる", 90);
                close.DialogResult = DialogResult.Cancel;
                close.Margin = new Padding(0);

                FlowLayoutPanel buttons = new FlowLayoutPanel
                {
                    Anchor = AnchorStyles.Right,
                    AutoSize = true,
                    AutoSizeMode = AutoSizeMode.GrowAndShrink,
                    FlowDirection = FlowDirection.LeftToRight,
                    Margin = new Padding(0),
                    WrapContents = false,
                };
                buttons.Controls.Add(_show);
                buttons.Controls.Add(save);
                buttons.Controls.Add(close);
                root.Controls.Add(buttons);

                Controls.Add(root);
                CancelButton = close;
                // Fills the table and sets the show button before the form is sized and shown.
                Reload();
                Size contentSize = root.PreferredSize;
                // The window is never narrower than the scaled list width, even when the panel
                // reports less.
                int contentWidth = Math.Max(contentSize.Width, _listWidthPx);
                ClientSize = new Size(contentWidth + Padding.Horizontal, contentSize.Height + Padding.Vertical);
            }

            internal DiffJump Jump { get; private set; }

            // 表の選択中モジュール。
            private ModuleComparison Selected
            {
                // Tag always holds the ModuleComparison stored by Reload. MultiSelect is off, so
                // at most one item is selected.
                get { return _list.SelectedItems.Count == 0 ? null : (ModuleComparison)_list.SelectedItems[0].Tag; }
            }

            private void Reload()
            {
                // BeginUpdate stops redrawing while the rows are rebuilt. EndUpdate sits in
                // finally so that an exception cannot leave the list frozen.
                _list.BeginUpdate();
                try
                {
                    _list.Items.Clear();
                    // With the filter on, only items whose HasDifference is true are listed, in
                    // result order.
                    IEnumerable<ModuleComparison> rows = _state.ShowDifferencesOnly
                        ? _result.Items.Where(item => item.HasDifference)
                        : _result.Items;
                    foreach (var item in rows)
                    {
                        ListViewItem row = new ListViewItem(DiffLabels.Of(item.Status)) { Tag = item };
                        row.SubItems.Add(item.Name);
                        row.SubItems.Add(DiffLabels.Of(item.Kind));
                        // Zero counts are left blank rather than shown as +0 or -0; for example, 3
                        // inserted lines shows +3.
                        row.SubItems.Add(item.InsertedCount > 0 ? string.Format("+{0}", item.InsertedCount) : string.Empty);
                        row.SubItems.Add(item.DeletedCount > 0 ? string.Format("-{0}", item.DeletedCount) : string.Empty);
                        row.SubItems.Add(DiffLabels.Remark(item));
                        if (!item.HasDifference)
                        {
                            row.ForeColor = SystemColors.GrayText;
                        }
                        _list.Items.Add(row);
                    }
                    if (_list.Items.Count > 0)
                    {
                        // Selecting the first row keeps the show button usable right after a
                        // reload. An empty list leaves no selection.
                        _list.Items[0].Selected = true;
                    }
                    FitColumns();
                }
                finally
                {
                    _list.EndUpdate();
                }
                // Runs after EndUpdate so the button state also matches an empty list, where no
                // row gets selected.
                UpdateButtons();
            }

            private void UpdateButtons()
            {
                ModuleComparison item = Selected;
                // Excluded modules have nothing to show, so the button is off for them as well as
                // when nothing is selected.
                _show.Enabled = item != null && item.Status != ModuleStatus.Excluded;
            }

            private void ShowSelected()
            {
                ModuleComparison item = Selected;
                // Checked again here because ItemActivate reaches this method without going
                // through the disabled button.
                if (item == null || item.Status == ModuleStatus.Excluded)
                {
                    return;
                }
                // A null jump means the view was only closed. The list then stays open for another
                // choice.
                DiffJump jump = DiffViewDialog.Show(_result, item, _state, _logger);
                if (jump != null)
                {
                    Jump = jump;
                    DialogResult = DialogResult.OK;
                    Close();
                }
            }

            private void SaveAll()
            {
                using (SaveFileDialog dialog = new SaveFileDialog())
                {
                    dialog.AddExtension = true;
                    dialog.DefaultExt = "diff";
                    // The suggested name drops the current project's extension, so Book1.xlsm
                    // becomes Book1.diff.
                    dialog.FileName = Path.GetFileNameWithoutExtension(_result.LeftName) + ".diff";
                    dialog.Filter = "差分ファイル (*.diff)|*.diff|すべてのファイル (*.*)|*.*";
                    dialog.OverwritePrompt = true;
                    dialog.Title = "差分を保存";
                    if (dialog.ShowDialog(this) != DialogResult.OK)
                    {
                        return;
                    }
                    try
                    {
                        // UnifiedDiffWriter builds the whole text before anything is written, and
                        // the file is written with the runtime's Encoding.Default.
                        File.WriteAllText(dialog.FileName, UnifiedDiffWriter.WriteAll(_result), Encoding.Default);
                        _logger.Info("差分を保存しました: " + dialog.FileName);
                    }
                    catch (IOException error)
                    {
                        // Write failures from I/O or access rights are logged with the path and
                        // shown as the same warning. The list stays open, and other exception
                        // types are not caught here.
                        _logger.Error("差分を保存できませんでした: " + dialog.FileName, error);
                        UserDialogs.ShowWarning(DiffProductInfo.ProductName, "ファイルを保存できませんでした。\r\n\r\n保存先のフォルダと、ファイルが開かれていないかを確認してください。");
                    }
                    catch (UnauthorizedAccessException error)
                    {
                        _logger.Error("差分を保存できませんでした: " + dialog.FileName, error);
                        UserDialogs.ShowWarning(DiffProductInfo.ProductName, "ファイルを保存できませんでした。\r\n\r\n保存先のフォルダと、ファイルが開かれていないかを確認してください。");
                    }
                }
            }

            private void FitColumns()
            {
                // 横幅は実際の行に合わせ、最後の「備考」列に残りを含める。
                int left = 0;
                // last is fixed once so the final column can be told apart. left sums the widths
                // already given to earlier columns.
                for (int last = _list.Columns.Count - 1, column = 0; column <= last; column++)
                {
                    // Each column starts from its header width and grows to its widest cell,
                    // measured with the list's own font.
                    int width = TextRenderer.MeasureText(_list.Columns[column].Text, _list.Font).Width;
                    foreach (ListViewItem row in _list.Items)
                    {
                        // Every row carries its main text plus five subitems, one per column, so
                        // indexing by column stays in range.
                        width = Math.Max(width, TextRenderer.MeasureText(row.SubItems[column].Text, _list.Font).Width);
                    }
                    width += 16;
                    if (column == last)
                    {
                        // The last column fills what is left of the scaled width after the
                        // vertical scrollbar and 4 pixels, but it never shrinks below its own
                        // content. For example, 720 − 500 used − 17 for the scrollbar − 4 = 199.
                        width = Math.Max(width, _listWidthPx - left - SystemInformation.VerticalScrollBarWidth - 4);
                    }
                    _list.Columns[column].Width = width;
                    left += width;
                }
            }

            /// <summary>
            /// AutoSize lets longer text widen the button past the minimum width. The 8-pixel right
            /// margin spaces it from its neighbour.
            /// </summary>
            private static Button NewButton(string text, int minimumWidth)
            {
                return new Button
                {
                    Text = text,
                    AutoSize = true,
                    AutoSizeMode = AutoSizeMode.GrowAndShrink,
                    MinimumSize = new Size(minimumWidth, 28),
                    Margin = new Padding(0, 0, 8, 0),
                };
            }

            private static Label NewLabel(string text, int bottomMargin)
            {
                return new Label
                {
                    AutoSize = true,
                    Margin = new Padding(0, 0, 0, bottomMargin),
                    Text = text,
                };
            }
        }
    }
}
