/*
 * Shows a modal form that asks for the output folder and the skip-empty-document option, and turns
 * an accepted form into an ExportOptions. The outer class only owns the form: Show runs it modally
 * and reads its two values back, and Dispose releases it. The nested form builds its layout in
 * code from nested TableLayoutPanels and sizes itself from the root panel's preferred size. It
 * opens the folder browser automatically when no starting folder is given, and it refuses to close
 * with OK while the folder box is blank.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using VBEForge.Core.Ui;
using VBEForge.Export.Export;

namespace VBEForge.Export.UI
{
    /// <summary>
    /// エクスポート対象プロジェクトと出力先フォルダを指定するダイアログ
    /// </summary>
    public sealed class ExportOptionsDialog : IDisposable
    {
        private readonly OptionsForm _form;

        public ExportOptionsDialog(
            string projectName,
            string initialDirectory,
            bool initialSkipEmptyDocumentModules)
        {
            // The form is created here, not in Show, so its controls and initial values exist
            // before the dialog is displayed.
            _form = new OptionsForm(projectName, initialDirectory, initialSkipEmptyDocumentModules);
        }

        /// <summary>入力が確定した場合は出力設定、中止した場合は null を返す。</summary>
        public ExportOptions Show()
        {
            // Any result other than OK yields null, so the caller can treat null as abandoned.
            // That includes the Cancel button, Esc and the title-bar close.
            if (_form.ShowDialog() != DialogResult.OK)
            {
                return null;
            }
            // TryAccept has already rejected a blank or whitespace-only folder, so the
            // ExportOptions constructor's check does not throw for an OK result.
            return new ExportOptions(_form.OutputDirectory, _form.SkipEmptyDocumentModules);
        }

        public void Dispose()
        {
            _form.Dispose();
        }

        private sealed class OptionsForm : Form
        {
            /// <summary>
            /// Width of the content column at the reference font height below; the constructor
            /// scales it for larger fonts.
            /// </summary>
            private const int BaseContentWidth = 520;
            private const float BaseFontHeight = 15f;
            private readonly TextBox _directoryBox;
            private readonly CheckBox _skipEmptyBox;

            internal OptionsForm(string projectName, string initialDirectory, bool initialSkipEmpty)
            {
                Text = ExportProductInfo.ProductName;
                FormBorderStyle = FormBorderStyle.FixedDialog;
                StartPosition = FormStartPosition.CenterScreen;
                MinimizeBox = false;
                MaximizeBox = false;
                ShowInTaskbar = false;
                AutoScaleMode = AutoScaleMode.Font;
                Padding = new Padding(14);

                // Scales the column width by the form font's height relative to 15. For example,
                // Font.Height 18 gives 520 × 18 / 15 = 624, and Font.Height 15 leaves 520.
                int contentWidth = (int)Math.Round(BaseContentWidth * (Font.Height / BaseFontHeight));

                var root = new TableLayoutPanel
                {
                    ColumnCount = 1,
                    AutoSize = true,
                    AutoSizeMode = AutoSizeMode.GrowAndShrink,
                    Location = new Point(Padding.Left, Padding.Top)
                };
                // A single absolute-width column fixes the width of every row. The folder row and
                // the button bar then stretch to contentWidth through their Left|Right anchors.
                root.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, contentWidth));

                root.Controls.Add(NewLabel("対象プロジェクト: " + projectName, 12));
                root.Controls.Add(NewLabel("出力先フォルダ:", 4));

                // A null initial directory becomes an empty string, which also triggers the
                // automatic browse at the end of the constructor.
                _directoryBox = new TextBox
                {
                    Anchor = AnchorStyles.Left | AnchorStyles.Right,
                    Margin = new Padding(0),
                    Text = initialDirectory ?? string.Empty
                };
                var browseButton = new Button
                {
                    Text = "参照...",
                    AutoSize = true,
                    AutoSizeMode = AutoSizeMode.GrowAndShrink,
                    MinimumSize = new Size(90, 25),
                    Margin = new Padding(8, 0, 0, 0)
                };
                browseButton.Click += (sender, args) => BrowseForFolder();

                var directoryRow = new TableLayoutPanel
                {
                    Anchor = AnchorStyles.Left | AnchorStyles.Right,
                    ColumnCount = 2,
                    AutoSize = true,
                    AutoSizeMode = AutoSizeMode.GrowAndShrink,
                    Margin = new Padding(0, 0, 0, 14)
                };
                // The text box takes all remaining width, while the browse button's column is
                // sized to fit the button.
                directoryRow.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
                directoryRow.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
                directoryRow.Controls.Add(_directoryBox, 0, 0);
                directoryRow.Controls.Add(browseButton, 1, 0);
                root.Controls.Add(directoryRow);

                _skipEmptyBox = new CheckBox
                {
                    AutoSize = true,
                    Checked = initialSkipEmpty,
                    Margin = new Padding(0, 0, 0, 2),
                    Text = "コードが空のドキュメントモジュールを出力しない"
                };
                root.Controls.Add(_skipEmptyBox);

                var skipEmptyHint = NewLabel(
                    "ThisWorkbook や Sheet1 など、Microsoft Excel Objects のうち" + Environment.NewLine
                    + "コードが 1 行も書かれていないものを出力対象から除外します。", 16);
                skipEmptyHint.ForeColor = SystemColors.GrayText;
                // The hint is grey and gets an 18-pixel left margin, which indents it under the
                // checkbox.
                skipEmptyHint.Margin = new Padding(18, 0, 0, 16);
                root.Controls.Add(skipEmptyHint);

                var aboutButton = new Button
                {
                    Text = "バージョン情報",
                    AutoSize = true,
                    AutoSizeMode = AutoSizeMode.GrowAndShrink,
                    MinimumSize = new Size(120, 28),
                    Margin = new Padding(0),
                    Anchor = AnchorStyles.Left
                };
                aboutButton.Click += (sender, args) => ShowAbout();

                // No DialogResult is set on this button, so a click does not close the form by
                // itself; TryAccept decides.
                var okButton = new Button
                {
                    Text = "エクスポート",
                    AutoSize = true,
                    AutoSizeMode = AutoSizeMode.GrowAndShrink,
                    MinimumSize = new Size(110, 28),
                    Margin = new Padding(0, 0, 8, 0),
                    Anchor = AnchorStyles.Right
                };
                okButton.Click += (sender, args) => TryAccept();

                // DialogResult.Cancel makes WinForms close the modal form with Cancel when this
                // button is clicked, with no handler needed.
                var cancelButton = new Button
                {
                    Text = "キャンセル",
                    AutoSize = true,
                    AutoSizeMode = AutoSizeMode.GrowAndShrink,
                    MinimumSize = new Size(90, 28),
                    Margin = new Padding(0),
                    Anchor = AnchorStyles.Right,
                    DialogResult = DialogResult.Cancel
                };

                var buttonBar = new TableLayoutPanel
                {
                    Anchor = AnchorStyles.Left | AnchorStyles.Right,
                    ColumnCount = 4,
                    AutoSize = true,
                    AutoSizeMode = AutoSizeMode.GrowAndShrink,
                    Margin = new Padding(0)
                };
                buttonBar.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
                buttonBar.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
                buttonBar.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
                buttonBar.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
                buttonBar.Controls.Add(aboutButton, 0, 0);
                // A zero-size label fills the 100% column. This pushes the OK and Cancel buttons
                // to the right edge while the about button stays on the left.
                buttonBar.Controls.Add(new Label { Width = 0, Height = 0, Margin = new Padding(0) }, 1, 0);
                buttonBar.Controls.Add(okButton, 2, 0);
                buttonBar.Controls.Add(cancelButton, 3, 0);
                root.Controls.Add(buttonBar);

                Controls.Add(root);
                // Enter triggers the OK button's click and thus TryAccept; Esc triggers the Cancel
                // button.
                AcceptButton = okButton;
                CancelButton = cancelButton;

                // The client size is the laid-out panel plus the form padding. Math.Max keeps the
                // width at least contentWidth even if the preferred width comes out smaller. With
                // contentWidth 520 and 14 pixels of padding on each side, the client width is at
                // least 548.
                var preferred = root.PreferredSize;
                int width = Math.Max(preferred.Width, contentWidth) + Padding.Horizontal;
                ClientSize = new Size(width, preferred.Height + Padding.Vertical);

                // With no starting folder, the browser opens when the form is first shown rather
                // than in the constructor, so it appears over the visible dialog.
                if (string.IsNullOrEmpty(_directoryBox.Text))
                {
                    Shown += (sender, args) => BrowseForFolder();
                }
            }

            /// <summary>
            /// The value is trimmed on every read, so leading or trailing spaces typed in the box
            /// never reach ExportOptions.
            /// </summary>
            internal string OutputDirectory => _directoryBox.Text.Trim();

            internal bool SkipEmptyDocumentModules => _skipEmptyBox.Checked;

            private static Label NewLabel(string text, int bottomMargin)
            {
                return new Label
                {
                    AutoSize = true,
                    Margin = new Padding(0, 0, 0, bottomMargin),
                    Text = text
                };
            }

            private void BrowseForFolder()
            {
                // The current text is offered as the starting folder only when it names an
                // existing directory; otherwise null is passed.
                string initial = Directory.Exists(OutputDirectory) ? OutputDirectory : null;
                string selected = UserDialogs.SelectFolder("出力先フォルダを選択してください。", initial);
                // A null result leaves the box unchanged.
                if (selected != null)
                {
                    _directoryBox.Text = selected;
                }
            }

            private void ShowAbout()
            {
                AboutDialog.Show(ExportProductInfo.ProductName, ExportProductInfo.Description, typeof(ExportOptionsDialog).Assembly);
            }

            private void TryAccept()
            {
                // Checks the trimmed value, so a box holding only spaces is rejected with a
                // warning and the form stays open.
                if (string.IsNullOrEmpty(OutputDirectory))
                {
                    UserDialogs.ShowWarning(ExportProductInfo.ProductName, "出力先フォルダを指定してください。");
                    return;
                }
                // Setting DialogResult before Close makes ShowDialog return OK, which Show turns
                // into options.
                DialogResult = DialogResult.OK;
                Close();
            }
        }
    }
}
