/*
 * Asks, in a modal dialog, what to compare the current project with: a folder on disk or another
 * open project. It also asks whether trailing whitespace and letter case are ignored. The form
 * takes its starting choices from DiffSettings, which are only read here, and keeps the folder box
 * or the project list enabled only for the chosen option. TryAccept builds a DiffRequest only
 * after the choice checks out, and Show returns that request on OK and null otherwise.
 */
using System;
using System.IO;
using System.Linq;
using System.Drawing;
using VBEForge.Diff.Diff;
using System.Windows.Forms;
using VBEForge.Core.Ui;
using System.Collections.Generic;

namespace VBEForge.Diff.UI
{
    public static class DiffOptionsDialog
    {
        // null はキャンセル。ユーザー操作に紐づく通常の中止であり、エラーではない。
        public static DiffRequest Show(string projectName, string initialDirectory, IReadOnlyList<ProjectTarget> targets, VBEForge.Core.Settings.DiffSettings settings)
        {
            // The cancel button, Esc and the title-bar close all end with a result other than OK,
            // so each of them returns null.
            using (OptionsForm form = new OptionsForm(projectName, initialDirectory, targets, settings))
            {
                return form.ShowDialog() == DialogResult.OK ? form.Request : null;
            }
        }

        private sealed class OptionsForm : Form
        {
            /// <summary>
            /// The layout is designed for a 15-pixel font and scaled by the real font height, so an
            /// 18-pixel font gives 520 × 18 / 15 = 624 pixels.
            /// </summary>
            private const int BaseContentWidth = 520;
            private const float BaseFontHeight = 15f;
            /// <summary>
            /// Left indent that places each option's controls under its radio button.
            /// </summary>
            private const int IndentWidth = 18;

            private readonly RadioButton _folderOption;
            private readonly RadioButton _projectOption;
            private readonly TextBox _directoryBox;
            private readonly Button _browse;
            private readonly ComboBox _projectBox;
            private readonly CheckBox _ignoreWhitespaceBox;
            private readonly CheckBox _ignoreCaseBox;

            internal OptionsForm(string projectName, string initialDirectory, IReadOnlyList<ProjectTarget> targets, VBEForge.Core.Settings.DiffSettings settings)
            {
                Text = DiffProductInfo.ProductName;
                FormBorderStyle = FormBorderStyle.FixedDialog;
                StartPosition = FormStartPosition.CenterScreen;
                MinimizeBox = false;
                MaximizeBox = false;
                ShowInTaskbar = false;
                AutoScaleMode = AutoScaleMode.Font;
                Padding = new Padding(14);
                int targetWidth = (int)Math.Round(BaseContentWidth * (Font.Height / BaseFontHeight));

                TableLayoutPanel root = new TableLayoutPanel { ColumnCount = 1, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink };
                root.Location = new Point(Padding.Left, Padding.Top);
                root.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, targetWidth));
                root.Controls.Add(NewLabel("現在のプロジェクト: " + projectName, 12));
                root.Controls.Add(NewLabel("比較相手:", 4));

                _folderOption = NewOption("フォルダ");
                root.Controls.Add(_folderOption);
                // A null starting folder becomes an empty box.
                _directoryBox = new TextBox { Anchor = AnchorStyles.Left | AnchorStyles.Right, Margin = new Padding(0), Text = initialDirectory ?? string.Empty };
                _browse = new Button { Text = "参照...", AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, MinimumSize = new Size(90, 25), Margin = new Padding(8, 0, 0, 0) };
                _browse.Click += delegate { BrowseForFolder(); };
                TableLayoutPanel pathRow = new TableLayoutPanel { Anchor = AnchorStyles.Left | AnchorStyles.Right, ColumnCount = 2, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, Margin = new Padding(IndentWidth, 0, 0, 10) };
                // The text box column takes all the remaining width, and the browse column takes
                // only what the button needs.
                pathRow.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
                pathRow.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
                pathRow.Controls.Add(_directoryBox, 0, 0);
                pathRow.Controls.Add(_browse, 1, 0);
                root.Controls.Add(pathRow);

                _projectOption = NewOption("開いている別のプロジェクト");
                root.Controls.Add(_projectOption);
                _projectBox = new ComboBox { Anchor = AnchorStyles.Left | AnchorStyles.Right, DropDownStyle = ComboBoxStyle.DropDownList, Margin = new Padding(IndentWidth, 0, 0, 2) };
                // The items are the ProjectTarget objects themselves, so the list shows their
                // ToString text and SelectedItem gives back the target.
                _projectBox.Items.AddRange(targets.Cast<object>().ToArray());
                root.Controls.Add(_projectBox);

                // When there are no targets, the note switches to explaining why the list is
                // empty.
                Label targetNote = NewLabel(targets.Count == 0 ? "比較できるプロジェクトがありません。保存済みのブックを開いてください。" : "保存されていないブックと、パスワードで保護されたプロジェクトは選べません。", 14);
                targetNote.ForeColor = SystemColors.GrayText;
                targetNote.Margin = new Padding(IndentWidth, 0, 0, 14);
                root.Controls.Add(targetNote);

                // Both ignore checkboxes start from the saved settings.
                _ignoreWhitespaceBox = new CheckBox { AutoSize = true, Checked = settings.IgnoreTrailingWhitespace, Margin = new Padding(0, 0, 0, 2), Text = "行末の空白を無視する" };
                root.Controls.Add(_ignoreWhitespaceBox);
                _ignoreCaseBox = new CheckBox { AutoSize = true, Checked = settings.IgnoreCase, Margin = new Padding(0, 0, 0, 2), Text = "大文字小文字の違いを無視する" };
                root.Controls.Add(_ignoreCaseBox);
                Label caseNote = NewLabel("VBE が自動で揃える識別子の表記（Dim i と Dim I など）の違いを、" + Environment.NewLine + "差分として扱いません。", 16);
                caseNote.ForeColor = SystemColors.GrayText;
                caseNote.Margin = new Padding(IndentWidth, 0, 0, 16);
                root.Controls.Add(caseNote);

                Button about = new Button { Text = "バージョン情報", AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, MinimumSize = new Size(120, 28), Margin = new Padding(0), Anchor = AnchorStyles.Left };
                about.Click += delegate { ShowAbout(); };
                Button compare = new Button { Text = "比較", AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, MinimumSize = new Size(110, 28), Margin = new Padding(0, 0, 8, 0), Anchor = AnchorStyles.Right };
                // Compare has no DialogResult of its own. TryAccept sets OK only after validation,
                // so Enter through AcceptButton also goes through the checks.
                compare.Click += delegate { TryAccept(); };
                Button cancel = new Button { Text = "キャンセル", AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, MinimumSize = new Size(90, 28), Margin = new Padding(0), Anchor = AnchorStyles.Right, DialogResult = DialogResult.Cancel };
                // Four columns: the about button on the left, a stretching empty column, then
                // compare and cancel pushed to the right edge.
                TableLayoutPanel actionRow = new TableLayoutPanel { Anchor = AnchorStyles.Left | AnchorStyles.Right, ColumnCount = 4, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, Margin = new Padding(0) };
                actionRow.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
                actionRow.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
                actionRow.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
                actionRow.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
                actionRow.Controls.Add(about, 0, 0);
                // Zero-sized placeholder that fills the percent column.
                actionRow.Controls.Add(new Label { Width = 0, Height = 0, Margin = new Padding(0) }, 1, 0);
                actionRow.Controls.Add(compare, 2, 0);
                actionRow.Controls.Add(cancel, 3, 0);
                root.Controls.Add(actionRow);

                Controls.Add(root);
                AcceptButton = compare;
                CancelButton = cancel;
                // The initial selection is applied before the CheckedChanged handlers are
                // attached. UpdateEnabled then runs once explicitly to match it.
                ApplyInitialTarget(targets, settings);
                _folderOption.CheckedChanged += delegate { UpdateEnabled(); };
                _projectOption.CheckedChanged += delegate { UpdateEnabled(); };
                UpdateEnabled();
                Size contentSize = root.PreferredSize;
                int contentWidth = Math.Max(contentSize.Width, targetWidth);
                ClientSize = new Size(contentWidth + Padding.Horizontal, contentSize.Height + Padding.Vertical);
            }

            // ダイアログが確定した比較条件。キャンセルされた場合は null のままになる。
            internal DiffRequest Request { get; private set; }

            /// <summary>
            /// Trimmed on every read, so a box holding only spaces counts as empty.
            /// </summary>
            private string SelectedDirectory { get { return _directoryBox.Text.Trim(); } }

            private void ApplyInitialTarget(IReadOnlyList<ProjectTarget> targets, VBEForge.Core.Settings.DiffSettings settings)
            {
                // With no targets, the project option cannot be chosen.
                _projectOption.Enabled = targets.Count > 0;
                // The last used project is matched by file path, ignoring case. The result is null
                // when that project is not among the targets, including when the list is empty.
                ProjectTarget preferred = targets.FirstOrDefault(target => string.Equals(target.FilePath, settings.LastTargetProjectPath, StringComparison.OrdinalIgnoreCase));
                if (targets.Count > 0)
                {
                    // The list shows the last used project if it is open, or else the first
                    // target. This happens even when the folder option ends up chosen.
                    _projectBox.SelectedItem = preferred ?? targets[0];
                }
                // The project option is chosen only when the last kind was a project and that
                // project is open again. For example, a last target that has since been closed
                // falls back to the folder option.
                bool chooseProject = settings.LastTargetKind == VBEForge.Core.Settings.DiffSettings.TargetKindProject && preferred != null;
                _projectOption.Checked = chooseProject;
                // Both radios are set explicitly so that exactly one is checked, whatever their
                // previous state.
                _folderOption.Checked = !chooseProject;
            }

            private void UpdateEnabled()
            {
                // Only the controls of the chosen option accept input.
                _directoryBox.Enabled = _folderOption.Checked;
                _browse.Enabled = _folderOption.Checked;
                _projectBox.Enabled = _projectOption.Checked;
            }

            private static RadioButton NewOption(string text)
            {
                return new RadioButton { AutoSize = true, Margin = new Padding(0, 0, 0, 4), Text = text };
            }

            private static Label NewLabel(string text, int bottomMargin)
            {
                return new Label { AutoSize = true, Margin = new Padding(0, 0, 0, bottomMargin), Text = text };
            }

            private void BrowseForFolder()
            {
                // A folder that no longer exists is not passed as the starting point; null is
                // passed instead.
                string initial = Directory.Exists(SelectedDirectory) ? SelectedDirectory : null;
                string folder = UserDialogs.SelectFolder("比較するフォルダを選択してください。", initial);
                // A null result leaves the current text unchanged.
                if (folder != null)
                {
                    _directoryBox.Text = folder;
                }
            }

            private void ShowAbout()
            {
                // The dialog's own assembly is passed for the version details.
                AboutDialog.Show(DiffProductInfo.ProductName, DiffProductInfo.Description, typeof(DiffOptionsDialog).Assembly);
            }

            // 比較できない条件のときはダイアログを閉じず、続けて編集できる。
            private void TryAccept()
            {
                // The checkbox values go into the request whichever target is chosen.
                DiffOptions options = new DiffOptions(_ignoreWhitespaceBox.Checked, _ignoreCaseBox.Checked);
                if (_folderOption.Checked)
                {
                    // The checks run in order: empty folder text first, then a missing folder. The
                    // folder's existence is checked only here, not while the user types.
                    if (string.IsNullOrEmpty(SelectedDirectory))
                    {
                        UserDialogs.ShowWarning(DiffProductInfo.ProductName, "比較するフォルダを指定してください。");
                        return;
                    }
                    if (!Directory.Exists(SelectedDirectory))
                    {
                        UserDialogs.ShowWarning(DiffProductInfo.ProductName, "指定したフォルダが見つかりません。");
                        return;
                    }
                    Request = DiffRequest.ForFolder(SelectedDirectory, options);
                }
                else
                {
                    // SelectedItem is null when nothing is selected, and the cast passes that
                    // through as null.
                    ProjectTarget target = _projectBox.SelectedItem as ProjectTarget;
                    if (target == null)
                    {
                        UserDialogs.ShowWarning(DiffProductInfo.ProductName, "比較するプロジェクトを選んでください。");
                        return;
                    }
                    // The request carries the target's file path, not the target object.
                    Request = DiffRequest.ForProject(target.FilePath, options);
                }
                // Reached only after one of the branches has built a request, and OK makes Show
                // return it.
                DialogResult = DialogResult.OK;
                Close();
            }
        }
    }
}
