/*
 * Shows one module's diff lines in a modal ListView, either as unified rows or as side-by-side
 * rows from SideBySideLayout. A shared DiffViewState chooses the layout and records toggles. Every
 * rebuild tags each row with a RowTag. The tags give the starts of change blocks, which drive
 * previous/next navigation and the position label. Activating a row that has a left line number
 * stores a DiffJump and closes the form with OK. Copy puts UnifiedDiffWriter's text on the
 * clipboard.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using VBEForge.Core.Logging;
using VBEForge.Core.Ui;
using VBEForge.Diff.Diff;

namespace VBEForge.Diff.UI
{
    /// <summary>
    /// 1 モジュールの差分を行番号付きで縦に連続表示するダイアログ。
    /// </summary>
    public static class DiffViewDialog
    {
        /// <param name="result">比較結果。タイトルに比較した両側の名前を出すのに使う。</param>
        /// <param name="item">表示するモジュールの比較結果。</param>
        public static DiffJump Show(DiffResult result, ModuleComparison item, DiffViewState state, ILogger? logger = null)
        {
            // ShowDialog blocks until the form closes. Jump stays null unless a row was activated,
            // so closing or pressing Esc returns null.
            using (var form = new ViewForm(result, item, state, logger ?? NullLogger.Instance))
            {
                form.ShowDialog();
                return form.Jump;
            }
        }

        /// <summary>
        /// 変更の塊の先頭行（0 始まり）だけを取り出す。差分が何行も続く場合も 1 箇所として数える。
        /// </summary>
        internal static IReadOnlyList<int> ChangeStarts(IReadOnlyList<bool> isChange)
        {
            // A start is a changed row whose previous row is unchanged, or a changed row at index
            // 0. For example, [F,T,T,F,T] gives [1,4].
            var starts = new List<int>();
            for (int index = 0; index < isChange.Count; index++)
            {
                if (isChange[index] && (index == 0 || !isChange[index - 1]))
                {
                    starts.Add(index);
                }
            }
            return starts;
        }

        /// <returns><paramref name="current"/> より後（<paramref name="forward"/> が真）／前の最も近い変更の塊の先頭。無ければ -1。</returns>
        internal static int NextChange(IReadOnlyList<int> changeStarts, int current, bool forward)
        {
            // The starts are ascending because ChangeStarts collects them by increasing index.
            // Comparisons are strict, so a row already on a start moves on. With [1,4]: forward
            // from -1 gives 1, forward from 1 gives 4, back from 4 gives 1, back from 1 gives -1.
            if (forward)
            {
                foreach (int start in changeStarts)
                {
                    if (start > current) return start;
                }
                return -1;
            }

            for (int index = changeStarts.Count - 1; index >= 0; index--)
            {
                if (changeStarts[index] < current) return changeStarts[index];
            }
            return -1;
        }

        private sealed class ViewForm : Form
        {
            /// <summary>
            /// Number of spaces that replace each tab in displayed code.
            /// </summary>
            private const int TabWidth = 4;
            private readonly ModuleComparison _item;
            private readonly DiffViewState _state;
            private readonly ILogger _logger;
            private readonly ListView _list;
            private readonly RadioButton _sideBySideOption;
            private readonly Label _position;
            /// <summary>
            /// Created here and not owned by any control, so the Dispose override releases it.
            /// </summary>
            private readonly Font _codeFont;
            /// <summary>
            /// Stays empty until the first Reload, so navigation does nothing before the rows
            /// exist.
            /// </summary>
            private IReadOnlyList<int> _changeStarts = Array.Empty<int>();

            internal ViewForm(DiffResult result, ModuleComparison item, DiffViewState state, ILogger logger)
            {
                _item = item;
                _state = state;
                _logger = logger;
                _codeFont = DiffLabels.CreateCodeFont(10f);

                Text = DiffProductInfo.ProductName + " - " + item.Name;
                FormBorderStyle = FormBorderStyle.Sizable;
                StartPosition = FormStartPosition.CenterScreen;
                MinimizeBox = false;
                ShowInTaskbar = false;
                AutoScaleMode = AutoScaleMode.Font;
                Padding = new Padding(10);

                // Starts at 80% of the working area of the screen under the cursor; for example,
                // 1920x1040 gives 1536x832.
                var area = Screen.FromPoint(Cursor.Position).WorkingArea;
                Size = new System.Drawing.Size((int)(area.Width * 0.8), (int)(area.Height * 0.8));
                MinimumSize = new System.Drawing.Size(640, 400);

                // Four rows: title, toolbar, the list taking all remaining height, and footer.
                var root = new TableLayoutPanel
                {
                    ColumnCount = 1,
                    RowCount = 4,
                    Dock = DockStyle.Fill
                };
                root.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                root.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                root.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
                root.RowStyles.Add(new RowStyle(SizeType.AutoSize));

                var title = NewLabel(item.Name + "（" + DiffLabels.Of(item.Status) + "）　　現在: " + result.LeftName + "　　比較相手: " + result.RightName);
                title.Margin = new Padding(0, 0, 0, 8);
                root.Controls.Add(title);

                var previousButton = NewButton("前の差分");
                previousButton.Click += delegate { MoveToChange(forward: false); };
                var nextButton = NewButton("次の差分");
                nextButton.Click += delegate { MoveToChange(forward: true); };
                _position = NewLabel(string.Empty);
                _position.Anchor = AnchorStyles.Left;
                _position.Margin = new Padding(4, 0, 24, 0);

                // Both radio buttons share the toolbar, so they toggle as a group. One handler is
                // enough because CheckedChanged fires on both checking and unchecking.
                _sideBySideOption = new RadioButton
                {
                    AutoSize = true,
                    Anchor = AnchorStyles.Left,
                    Checked = state.SideBySide,
                    Text = "左右に並べる"
                };
                var unifiedOption = new RadioButton
                {
                    AutoSize = true,
                    Anchor = AnchorStyles.Left,
                    Checked = !state.SideBySide,
                    Margin = new Padding(3, 3, 24, 3),
                    Text = "上下 1 列"
                };
                _sideBySideOption.CheckedChanged += delegate
                {
                    // Writes the choice into the caller's state object, so it persists after this
                    // dialog closes.
                    _state.SideBySide = _sideBySideOption.Checked;
                    Reload();
                };

                var copyButton = NewButton("コピー");
                // Copy stays disabled when every line is Unchanged, since there would be no change to
                // copy.
                copyButton.Enabled = item.Lines.Any(line => line.Kind != DiffLineKind.Unchanged);
                copyButton.Click += delegate { CopyToClipboard(); };

                var toolbar = new FlowLayoutPanel
                {
                    AutoSize = true,
                    AutoSizeMode = AutoSizeMode.GrowAndShrink,
                    FlowDirection = FlowDirection.LeftToRight,
                    Margin = new Padding(0, 0, 0, 6),
                    WrapContents = false
                };
                toolbar.Controls.Add(previousButton);
                toolbar.Controls.Add(nextButton);
                toolbar.Controls.Add(_position);
                toolbar.Controls.Add(_sideBySideOption);
                toolbar.Controls.Add(unifiedOption);
                toolbar.Controls.Add(copyButton);
                root.Controls.Add(toolbar);

                // HideSelection is false, so the highlighted row stays visible when focus moves to
                // a button.
                _list = new ListView
                {
                    Dock = DockStyle.Fill,
                    Font = _codeFont,
                    FullRowSelect = true,
                    HeaderStyle = ColumnHeaderStyle.Nonclickable,
                    HideSelection = false,
                    Margin = new Padding(0, 0, 0, 8),
                    MultiSelect = false,
                    View = View.Details
                };
                // Activating a row tries to jump; changing the selection refreshes the position
                // label.
                _list.ItemActivate += delegate { JumpToSelected(); };
                _list.SelectedIndexChanged += delegate { UpdatePosition(); };
                root.Controls.Add(_list);

                // The hint depends on whether a left-side module exists, matching the check in
                // JumpToSelected.
                var note = NewLabel(item.Left == null
                    ? "このモジュールは現在のプロジェクトに無いため、行へのジャンプはできません。"
                    : "現在のプロジェクト側の行をダブルクリックすると、VBE でその行を開きます。");
                note.ForeColor = SystemColors.GrayText;
                note.Anchor = AnchorStyles.Left;

                var closeButton = NewButton("閉じる");
                // With CancelButton set below, both this button and Esc close with Cancel and
                // leave Jump null.
                closeButton.DialogResult = DialogResult.Cancel;
                closeButton.Anchor = AnchorStyles.Right;
                closeButton.Margin = new Padding(0);
                var footer = new TableLayoutPanel
                {
                    ColumnCount = 2,
                    AutoSize = true,
                    AutoSizeMode = AutoSizeMode.GrowAndShrink,
                    Dock = DockStyle.Fill,
                    Margin = new Padding(0)
                };
                footer.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
                footer.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
                footer.Controls.Add(note, 0, 0);
                footer.Controls.Add(closeButton, 1, 0);
                root.Controls.Add(footer);

                Controls.Add(root);
                CancelButton = closeButton;
                // Rows are built only once the form is shown, when the list has its laid-out width
                // for FitColumns. The first change block is then selected.
                Shown += delegate
                {
                    Reload();
                    // 初めに見たいのは一番最初の「違い」。1 行目が同じでも読みやすいよう、そこへ合わせる。
                    MoveToChange(forward: true);
                };
                // Code column widths depend on the list's client width, so they are recomputed on
                // each resize.
                Resize += delegate { FitColumns(); };
            }

            internal DiffJump? Jump { get; private set; }

            protected override void Dispose(bool disposing)
            {
                if (disposing) _codeFont.Dispose();
                base.Dispose(disposing);
            }

            private void Reload()
            {
                // Columns are cleared along with items because the two layouts use different
                // column sets. EndUpdate and the cursor reset sit in finally, so they run even if
                // building fails.
                Cursor = Cursors.WaitCursor;
                _list.BeginUpdate();
                try
                {
                    _list.Items.Clear();
                    _list.Columns.Clear();
                    var rows = _state.SideBySide ? SideBySideRows() : UnifiedRows();
                    _list.Items.AddRange(rows.ToArray());
                    // Every row from both builders carries a RowTag, so the cast holds. Flags are
                    // read in row order, so the starts are list indices.
                    _changeStarts = ChangeStarts(rows.Select(row => ((RowTag)row.Tag!).IsChange).ToList());
                    FitColumns();
                }
                finally
                {
                    _list.EndUpdate();
                    Cursor = Cursors.Default;
                }
                // Clearing the items drops the selection, so the label is refreshed after each
                // rebuild.
                UpdatePosition();
            }

            private List<ListViewItem> SideBySideRows()
            {
                // 左列は現在のプロジェクト（Left）、右列は比較相手（Right）に揃える。
                // 行が無い側は行番号もコードも空欄にする。
                _list.Columns.Add("行", -2, HorizontalAlignment.Right);
                _list.Columns.Add("現在のプロジェクト");
                _list.Columns.Add("行", -2, HorizontalAlignment.Right);
                _list.Columns.Add("比較相手");

                var rows = new List<ListViewItem>();
                foreach (SideBySideRow row in SideBySideLayout.Build(_item.Lines))
                {
                    // The tag keeps the left line number, or null when the left cell is blank, so
                    // jumping also works in this layout.
                    var item = new ListViewItem(Number(row.Left))
                    {
                        Tag = new RowTag(row.Left?.Number, row.IsChange),
                        UseItemStyleForSubItems = false
                    };
                    ListViewItem.ListViewSubItem left = item.SubItems.Add(Display(row.Left?.Text));
                    item.SubItems.Add(Number(row.Right));
                    ListViewItem.ListViewSubItem right = item.SubItems.Add(Display(row.Right?.Text));
                    // Columns 0–1 take the left colour and columns 2–3 the right. A side with no
                    // line uses EmptyBack, not the deleted or inserted colour.
                    if (row.IsChange)
                    {
                        Color leftBack = row.Left == null ? DiffLabels.EmptyBack : DiffLabels.DeletedBack;
                        Color rightBack = row.Right == null ? DiffLabels.EmptyBack : DiffLabels.InsertedBack;
                        item.BackColor = leftBack;
                        left.BackColor = leftBack;
                        item.SubItems[2].BackColor = rightBack;
                        right.BackColor = rightBack;
                    }
                    rows.Add(item);
                }
                return rows;
            }

            private List<ListViewItem> UnifiedRows()
            {
                // Four columns: current line number, target line number, a +/- marker, and the
                // code.
                _list.Columns.Add("現在", -2, HorizontalAlignment.Right);
                _list.Columns.Add("相手", -2, HorizontalAlignment.Right);
                _list.Columns.Add(string.Empty, -2, HorizontalAlignment.Center);
                _list.Columns.Add("コード");

                var rows = new List<ListViewItem>();
                foreach (DiffLine line in _item.Lines)
                {
                    // Deleted and Inserted both count as changes, so a run of deletions followed
                    // by insertions forms a single block.
                    bool isChange = line.Kind != DiffLineKind.Unchanged;
                    // Deleted and Unchanged lines have a left number and can be jumped to. Inserted
                    // lines have none.
                    var item = new ListViewItem(Number(line.Left)) { Tag = new RowTag(line.Left?.Number, isChange) };
                    item.SubItems.Add(Number(line.Right));
                    item.SubItems.Add(line.Kind == DiffLineKind.Deleted ? "-" : line.Kind == DiffLineKind.Inserted ? "+" : string.Empty);
                    // line.Text prefers the left text, as DiffLine.Text does.
                    item.SubItems.Add(Display(line.Text));
                    if (line.Kind == DiffLineKind.Deleted) item.BackColor = DiffLabels.DeletedBack;
                    else if (line.Kind == DiffLineKind.Inserted) item.BackColor = DiffLabels.InsertedBack;
                    rows.Add(item);
                }
                return rows;
            }

            // 日本語などを含むコードを切らないよう、列幅は最長行に合わせて伸ばす。
            // 行番号・記号列は固定幅にして、残りをコード列（左右モードでは 2 列に分けて）に回す。
            private void FitColumns()
            {
                // Resize can fire before the first Reload, when there are no columns yet.
                if (_list.Columns.Count == 0) return;

                // Number columns are as wide as five digits plus 16 pixels of padding.
                int numberWidth = TextRenderer.MeasureText("00000", _codeFont).Width + 16;
                // Code columns are 1 and 3 side by side, and 3 in unified mode.
                int[] codeColumns = _state.SideBySide ? new[] { 1, 3 } : new[] { 3 };
                int fixedWidth = 0;
                for (int index = 0; index < _list.Columns.Count; index++)
                {
                    if (codeColumns.Contains(index)) continue;
                    // In unified mode, column 2 is the marker column and only needs to fit "+".
                    int width = index == 2 && !_state.SideBySide
                        ? TextRenderer.MeasureText("+", _codeFont).Width + 16
                        : numberWidth;
                    _list.Columns[index].Width = width;
                    fixedWidth += width;
                }

                // For example, a 1000-pixel-wide list side by side with two 60-pixel number
                // columns leaves 876, so each code column gets 438. Each column gets at least 120.
                int available = _list.ClientSize.Width - fixedWidth - 4;
                int perCodeColumn = Math.Max(120, available / codeColumns.Length);
                foreach (int column in codeColumns)
                {
                    int widest = 0;
                    foreach (ListViewItem row in _list.Items)
                    {
                        string text = row.SubItems[column].Text;
                        if (text.Length > 0) widest = Math.Max(widest, TextRenderer.MeasureText(text, _codeFont).Width);
                    }
                    // 最長の行が画面幅を超えても全体が入るように、列幅はコード列の枠より優先して広げる。
                    _list.Columns[column].Width = Math.Max(perCodeColumn, widest + 16);
                }
            }

            private void MoveToChange(bool forward)
            {
                if (_changeStarts.Count == 0) return;
                // -1 means no row is selected, so forward goes to the first block and back finds
                // nothing.
                int current = _list.SelectedIndices.Count == 0 ? -1 : _list.SelectedIndices[0];
                int target = NextChange(_changeStarts, current, forward);
                if (target < 0) return;

                ListViewItem row = _list.Items[target];
                row.Selected = true;
                row.Focused = true;
                // 変更の塊の 5 行先まで見えるようにスクロールしてから、塊の先頭が見える位置に合わせる。
                _list.EnsureVisible(Math.Min(_list.Items.Count - 1, target + 5));
                _list.EnsureVisible(target);
                _list.Focus();
            }

            private void UpdatePosition()
            {
                if (_changeStarts.Count == 0)
                {
                    _position.Text = "差分はありません";
                    return;
                }
                int current = _list.SelectedIndices.Count == 0 ? -1 : _list.SelectedIndices[0];
                // The number of starts at or before the selection. With starts [1,4], selecting
                // row 5 shows "2 / 2"; with nothing selected, place is 0 and the total count is
                // shown instead.
                int place = _changeStarts.Count(start => start <= current);
                _position.Text = place == 0
                    ? $"差分 {_changeStarts.Count} か所"
                    : $"{place} / {_changeStarts.Count}";
            }

            private void JumpToSelected()
            {
                // A module missing from the current project, or a row without a left line, cannot
                // be opened, so nothing happens.
                if (_item.Left == null || _list.SelectedItems.Count == 0) return;
                // Null for rows without a left line: inserted rows in unified view, and rows with
                // a blank left side in side-by-side view.
                int? number = ((RowTag)_list.SelectedItems[0].Tag!).LeftNumber;
                if (number == null) return;
                Jump = new DiffJump(_item.Left.Name, number.Value);
                // Setting OK and closing ends ShowDialog, so Show returns the jump just stored.
                DialogResult = DialogResult.OK;
                Close();
            }

            private void CopyToClipboard()
            {
                try
                {
                    // The copied text is always the unified diff of the whole module, whichever
                    // layout is shown.
                    Clipboard.SetText(UnifiedDiffWriter.Write(_item));
                }
                catch (ExternalException exception)
                {
                    _logger.Error("クリップボードへコピーできませんでした。", exception);
                    UserDialogs.ShowWarning(DiffProductInfo.ProductName, "クリップボードにコピーできませんでした。\r\n\r\nしばらくしてから、もう一度お試しください。");
                }
            }

            private static string Number(CodeLine? line) => line?.Number.ToString() ?? string.Empty;
            /// <summary>
            /// Tabs become TabWidth spaces for display only; a missing side shows as an empty cell.
            /// </summary>
            private static string Display(string? text) => text == null ? string.Empty : text.Replace("\t", new string(' ', TabWidth));

            private static Button NewButton(string text) => new Button
            {
                Text = text,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                MinimumSize = new System.Drawing.Size(90, 26),
                Margin = new Padding(0, 0, 6, 0)
            };

            private static Label NewLabel(string text) => new Label { AutoSize = true, Margin = new Padding(0), Text = text };

            /// <summary>
            /// Stored in each row's Tag: LeftNumber drives jumping, and IsChange drives the
            /// change-block starts.
            /// </summary>
            private sealed class RowTag
            {
                internal RowTag(int? leftNumber, bool isChange)
                {
                    LeftNumber = leftNumber;
                    IsChange = isChange;
                }

                internal int? LeftNumber { get; }
                internal bool IsChange { get; }
            }
        }
    }
}
