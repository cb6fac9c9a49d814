/*
 * Asks the user what to do about one existing target file, using a modal form built in code, and
 * returns the choice to ProjectExporter. Decide creates a fresh form for each question, shows it,
 * reads the choice and disposes it. The form starts with Cancel as its answer, and each of its
 * five buttons overwrites that answer and closes the form. Any way of closing without a button
 * press therefore cancels the whole export.
 */
using System;
using System.IO;
using System.Windows.Forms;
using VBEForge.Core.Ui;
using VBEForge.Export.Export;

namespace VBEForge.Export.UI
{
    /// <summary>
    /// 上書き確認ダイアログ
    /// 「上書き」「スキップ」に加えて「すべて上書き」「すべてスキップ」を一括指定できる。
    /// 選択を中止した場合は処理全体を中止する。
    /// </summary>
    public sealed class OverwritePromptDialog : IOverwriteDecider
    {
        public OverwriteChoice Decide(string filePath, string componentName)
        {
            // The using block disposes the form only after Choice has been read; Choice is a plain
            // property, so it can still be read after Close.
            using (var form = new PromptForm(filePath, componentName))
            {
                // ShowDialog's return value is ignored; the button handlers record the answer in
                // Choice instead.
                form.ShowDialog();
                return form.Choice;
            }
        }

        private sealed class PromptForm : Form
        {
            internal PromptForm(string filePath, string componentName)
            {
                // This is the default answer: closing with the title-bar button leaves Cancel,
                // which stops the run.
                Choice = OverwriteChoice.Cancel;

                Text = ExportProductInfo.ProductName;
                FormBorderStyle = FormBorderStyle.FixedDialog;
                StartPosition = FormStartPosition.CenterScreen;
                MinimizeBox = false;
                MaximizeBox = false;
                ShowInTaskbar = false;
                AutoScaleMode = AutoScaleMode.Font;
                Padding = new Padding(14);

                var root = new TableLayoutPanel
                {
                    ColumnCount = 1,
                    AutoSize = true,
                    AutoSizeMode = AutoSizeMode.GrowAndShrink,
                    Location = new System.Drawing.Point(Padding.Left, Padding.Top)
                };
                root.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));

                // Shows the component name, the file name and its folder separately.
                // GetDirectoryName returns null for a root path, hence the empty-string fallback.
                root.Controls.Add(new Label
                {
                    AutoSize = true,
                    Margin = new Padding(0, 0, 0, 16),
                    Text = "同じ名前のファイルが既に存在します。"
                        + Environment.NewLine + Environment.NewLine + "モジュール: " + componentName
                        + Environment.NewLine + "ファイル: " + Path.GetFileName(filePath)
                        + Environment.NewLine + "場所: " + (Path.GetDirectoryName(filePath) ?? string.Empty)
                });

                var buttonBar = new FlowLayoutPanel
                {
                    AutoSize = true,
                    AutoSizeMode = AutoSizeMode.GrowAndShrink,
                    FlowDirection = FlowDirection.LeftToRight,
                    Margin = new Padding(0),
                    WrapContents = false
                };
                // The buttons are laid out left to right in this order. The two "all" choices make
                // ProjectExporter stop asking for the rest of the run.
                AddButton(buttonBar, "すべて上書き", OverwriteChoice.OverwriteAll);
                AddButton(buttonBar, "上書き", OverwriteChoice.Overwrite);
                AddButton(buttonBar, "スキップ", OverwriteChoice.Skip);
                AddButton(buttonBar, "すべてスキップ", OverwriteChoice.SkipAll);
                var cancelButton = AddButton(buttonBar, "キャンセル", OverwriteChoice.Cancel);
                root.Controls.Add(buttonBar);

                Controls.Add(root);
                // Esc clicks the Cancel button, which sets Cancel explicitly. No AcceptButton is
                // set, so Enter has no form-level default.
                CancelButton = cancelButton;

                var preferred = root.PreferredSize;
                // Sized from the panel's preferred size plus 14 pixels of padding on every side,
                // so the form fits the message and the unwrapped button row.
                ClientSize = new System.Drawing.Size(
                    preferred.Width + Padding.Horizontal,
                    preferred.Height + Padding.Vertical);
            }

            internal OverwriteChoice Choice { get; private set; }

            private Button AddButton(Control parent, string caption, OverwriteChoice choice)
            {
                var button = new Button
                {
                    Text = caption,
                    AutoSize = true,
                    AutoSizeMode = AutoSizeMode.GrowAndShrink,
                    MinimumSize = new System.Drawing.Size(104, 30),
                    Margin = new Padding(0, 0, 8, 0)
                };
                // Each handler captures its own choice value. Setting Choice before Close is what
                // makes the answer visible to Decide.
                button.Click += (sender, args) =>
                {
                    Choice = choice;
                    Close();
                };
                parent.Controls.Add(button);
                return button;
            }
        }
    }
}
