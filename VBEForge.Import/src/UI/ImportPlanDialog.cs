/*
 * Shows the import plan as a checklist, lets the user choose which rows to import, and returns the
 * narrowed plan, or null on cancel. Confirm builds PlanForm around the plan. Each list row keeps
 * its ImportPlanItem in Tag, so checked rows map straight back to plan items. Rows whose action is
 * Skip start unchecked and grey and cannot be checked. Each check change recomputes a summary from
 * the current selection, and the run button is enabled only while at least one row would be
 * imported.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using VBEForge.Core.Ui;
using VBEForge.Import.Import;

namespace VBEForge.Import.UI;

/// <summary>
/// インポート計画の確認画面。
/// 実際のVBE操作は、呼び出し側の処理へ戻ってから行う。
/// </summary>
public static class ImportPlanDialog
{
    /// <summary>
    /// 計画を利用者に示して確認を求める。「実行」で選択を反映した、取り込む項目のみの計画を返す。
    /// </summary>
    public static ImportPlan? Confirm(string projectName, ImportOptions options, ImportPlan plan)
    {
        // The using declaration disposes the form when Confirm returns, which is after
        // SelectedItems has been read.
        using var form = new PlanForm(projectName, options, plan);
        return form.ShowDialog() == DialogResult.OK
            ? plan.WithSelection(form.SelectedItems)
            : null;
    }

    /// <summary>
    /// Unknown enum values fall back to their ToString name, so any other action still shows text
    /// in the list.
    /// </summary>
    internal static string DisplayName(ImportAction action)
    {
        return action switch
        {
            ImportAction.Add => "追加",
            ImportAction.Replace => "置き換え",
            ImportAction.UpdateDocument => "コード差し替え",
            ImportAction.Skip => "スキップ",
            _ => action.ToString(),
        };
    }

    private sealed class PlanForm : Form
    {
        private const int BaseContentWidth = 720;
        private const float BaseFontHeight = 15f;
        private const int VisibleRows = 12;
        private readonly ImportPlan _plan;
        private readonly ListView _list;
        private readonly Label _summary;
        private readonly Button _run;
        /// <summary>
        /// While true, the ItemChecked handler skips UpdateSummary, so a bulk change causes one
        /// summary update instead of one per row.
        /// </summary>
        private bool _loading;

        internal PlanForm(string projectName, ImportOptions options, ImportPlan plan)
        {
            _plan = plan;
            Text = ImportProductInfo.ProductName;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            AutoScaleMode = AutoScaleMode.Font;
            Padding = new Padding(14);

            // Same scaling as the options dialog: with a font 18 pixels high the width becomes 720
            // × 18 / 15 = 864.
            int contentWidth = (int)Math.Round(BaseContentWidth * (Font.Height / BaseFontHeight));

            var outer = new TableLayoutPanel { ColumnCount = 1, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink };
            outer.Location = new Point(Padding.Left, Padding.Top);
            outer.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, contentWidth));

            outer.Controls.Add(NewLabel("取り込み先プロジェクト: " + projectName, 2));
            outer.Controls.Add(NewLabel("取り込み元: " + options.SourceDirectory, 10));

            _summary = NewLabel(string.Empty, 8);
            var bold = new Font(Font, FontStyle.Bold);
            _summary.Font = bold;
            // The bold font is created here, so it is disposed with the label.
            _summary.Disposed += (_, _) => bold.Dispose();
            outer.Controls.Add(_summary);

            var selectAll = NewSmallButton("すべて選択");
            selectAll.Click += (_, _) => SetAllChecked(true);
            var deselectAll = NewSmallButton("すべて解除");
            deselectAll.Click += (_, _) => SetAllChecked(false);
            var selectionRow = new FlowLayoutPanel
            {
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                FlowDirection = FlowDirection.LeftToRight,
                Margin = new Padding(0, 0, 0, 6),
                WrapContents = false,
            };
            selectionRow.Controls.Add(selectAll);
            selectionRow.Controls.Add(deselectAll);
            outer.Controls.Add(selectionRow);

            // The height fits VisibleRows data rows plus one for the header. With Font.Height 15
            // that is (15 + 6) × 13 = 273 pixels.
            _list = new ListView
            {
                Anchor = AnchorStyles.Left | AnchorStyles.Right,
                CheckBoxes = true,
                FullRowSelect = true,
                GridLines = true,
                HeaderStyle = ColumnHeaderStyle.Nonclickable,
                Height = (Font.Height + 6) * (VisibleRows + 1),
                Margin = new Padding(0, 0, 0, 10),
                MultiSelect = false,
                View = View.Details,
            };
            _list.Columns.Add("ファイル");
            _list.Columns.Add("モジュール名");
            _list.Columns.Add("処理");
            _list.Columns.Add("備考");

            // Rows are filled before the check handlers are attached, and the first summary is
            // computed once later.
            _loading = true;
            foreach (ImportPlanItem item in plan.Items)
            {
                // Tag carries the plan item so that SelectedItems and the check handlers can
                // recover it from a row.
                var row = new ListViewItem(item.File.FileName) { Tag = item };
                row.SubItems.Add(item.File.ComponentName);
                row.SubItems.Add(DisplayName(item.Action));
                row.SubItems.Add(item.Reason ?? string.Empty);
                // Selectable rows start checked, so by default everything not skipped is imported.
                if (IsSelectable(item))
                {
                    row.Checked = true;
                }
                else
                {
                    row.ForeColor = SystemColors.GrayText;
                }
                _list.Items.Add(row);
            }
            _loading = false;

            // 取り込めないファイルは、選択を有効にしない。
            _list.ItemCheck += (_, args) =>
            {
                // ItemCheck fires before the state changes, so setting NewValue cancels a click on
                // a skipped row, and the row stays unchecked.
                if (!IsSelectable((ImportPlanItem)_list.Items[args.Index].Tag!))
                {
                    args.NewValue = CheckState.Unchecked;
                }
            };
            // ItemChecked fires after the change, so outside bulk updates the summary follows
            // every single click.
            _list.ItemChecked += (_, _) =>
            {
                if (!_loading)
                {
                    UpdateSummary();
                }
            };
            // Measured after the rows are added so that cell text counts toward the widths.
            FitColumns(_list, contentWidth, Font);
            outer.Controls.Add(_list);

            var note = NewLabel(
                "取り込みはブックを保存するまで確定しません。" + Environment.NewLine +
                "結果に問題があれば、ブックを保存せずに閉じると元の状態に戻せます。",
                14);
            note.ForeColor = SystemColors.GrayText;
            outer.Controls.Add(note);

            _run = new Button
            {
                Text = "インポート実行",
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                MinimumSize = new Size(120, 28),
                Margin = new Padding(0, 0, 8, 0),
                Anchor = AnchorStyles.Right,
                DialogResult = DialogResult.OK,
            };
            var cancel = new Button
            {
                Text = "キャンセル",
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                MinimumSize = new Size(90, 28),
                Margin = new Padding(0),
                Anchor = AnchorStyles.Right,
                DialogResult = DialogResult.Cancel,
            };

            var commandRow = new FlowLayoutPanel
            {
                Anchor = AnchorStyles.Right,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                FlowDirection = FlowDirection.LeftToRight,
                Margin = new Padding(0),
                WrapContents = false,
            };
            commandRow.Controls.Add(_run);
            commandRow.Controls.Add(cancel);
            outer.Controls.Add(commandRow);

            Controls.Add(outer);
            AcceptButton = _run;
            CancelButton = cancel;
            // Called explicitly because no ItemChecked event ran during the initial fill. This
            // sets the first summary and the initial enabled state of the run button.
            UpdateSummary();

            Size preferred = outer.PreferredSize;
            ClientSize = new Size(Math.Max(preferred.Width, contentWidth) + Padding.Horizontal,
                preferred.Height + Padding.Vertical);
        }

        /// <summary>
        /// Rebuilt from the checked rows on every access, in list order.
        /// </summary>
        internal IReadOnlyList<ImportPlanItem> SelectedItems => _list.CheckedItems
            .Cast<ListViewItem>()
            .Select(row => (ImportPlanItem)row.Tag!)
            .ToList();

        private static bool IsSelectable(ImportPlanItem item)
        {
            // 取り込めないファイルは、選択を有効にしない。
            return item.Action != ImportAction.Skip;
        }

        /// <summary>
        /// BeginUpdate suppresses repainting and _loading suppresses per-row summaries. The finally
        /// block restores both even if a row update throws, and then one summary is computed.
        /// Skipped rows are never touched, so Select All never checks them.
        /// </summary>
        private void SetAllChecked(bool isChecked)
        {
            _loading = true;
            _list.BeginUpdate();
            try
            {
                foreach (ListViewItem row in _list.Items)
                {
                    if (IsSelectable((ImportPlanItem)row.Tag!))
                    {
                        row.Checked = isChecked;
                    }
                }
            }
            finally
            {
                _list.EndUpdate();
                _loading = false;
            }
            UpdateSummary();
        }

        private void UpdateSummary()
        {
            // Counts per action come from the plan narrowed to the checked rows. For example, 3
            // Add and 2 Replace rows checked give 取り込む: 5 件. With nothing checked, importing is 0
            // and the run button is disabled.
            ImportPlan selected = _plan.WithSelection(SelectedItems);
            int importing = selected.AddCount + selected.ReplaceCount + selected.UpdateDocumentCount;
            _summary.Text = $"取り込む: {importing} 件（追加 {selected.AddCount}\u3000置き換え {selected.ReplaceCount}\u3000" +
                $"コード差し替え {selected.UpdateDocumentCount}）\u3000\u3000スキップ: {selected.SkipCount} 件";
            _run.Enabled = importing > 0;
        }

        /// <summary>
        /// Gives each column the width of its widest text, header or cell, plus 16, and adds the
        /// checkbox width to column 0. The last column takes at least the remaining width: with
        /// listWidth 720, 500 used by the first three columns and a 17-pixel scroll bar, it gets at
        /// least 720 − 500 − 17 − 4 = 199.
        /// </summary>
        private static void FitColumns(ListView list, int listWidth, Font font)
        {
            // The row checkbox is drawn inside column 0, so its width plus 6 is added to that
            // column.
            int checkBoxWidth = SystemInformation.MenuCheckSize.Width + 6;
            int used = 0;
            for (int i = 0; i < list.Columns.Count; i++)
            {
                int width = TextRenderer.MeasureText(list.Columns[i].Text, font).Width;
                foreach (ListViewItem item in list.Items)
                {
                    int cellWidth = TextRenderer.MeasureText(item.SubItems[i].Text, font).Width;
                    width = Math.Max(width, cellWidth);
                }
                width += 16;
                if (i == 0)
                {
                    width += checkBoxWidth;
                }
                if (i == list.Columns.Count - 1)
                {
                    int forRest = listWidth - used - SystemInformation.VerticalScrollBarWidth - 4;
                    width = Math.Max(width, forRest);
                }
                list.Columns[i].Width = width;
                used += width;
            }
        }

        private static Button NewSmallButton(string text)
        {
            return new Button
            {
                Text = text,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                MinimumSize = new Size(90, 25),
                Margin = new Padding(0, 0, 6, 0),
            };
        }

        private static Label NewLabel(string text, int bottomMargin)
        {
            return new Label { AutoSize = true, Margin = new Padding(0, 0, 0, bottomMargin), Text = text };
        }
    }
}
