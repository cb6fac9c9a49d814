/*
 * Collects the source folder and the document-module switch before an import, in a fixed-size
 * dialog whose width follows the system font. The caller constructs ImportOptionsDialog, calls
 * Show, then disposes it. The inner form is built once in the constructor and is owned by the
 * wrapper. Only the Next button's check sets the OK result, so Show builds ImportOptions only from
 * a trimmed, non-empty path that existed when it was accepted. Any other way of closing returns
 * null.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using VBEForge.Core.Ui;
using VBEForge.Import.Import;

namespace VBEForge.Import.UI;

/// <summary>
/// 取り込みオプション画面。
/// </summary>
public sealed class ImportOptionsDialog : IDisposable
{
    /// <summary>
    /// Created in the constructor and released only by Dispose, so Show must be called before
    /// Dispose.
    /// </summary>
    private readonly OptionsForm _form;

    public ImportOptionsDialog(string projectName, string initialDirectory, bool initialIncludeDocumentModules)
    {
        _form = new OptionsForm(projectName, initialDirectory, initialIncludeDocumentModules);
    }

    /// <summary>
    /// Blocks until the form closes. OK is set only by TryAccept, so the blank-path check in the
    /// ImportOptions constructor cannot fail here. The Cancel button, Esc and the title-bar close
    /// all give null.
    /// </summary>
    public ImportOptions? Show()
    {
        return _form.ShowDialog() == DialogResult.OK
            ? new ImportOptions(_form.SourceDirectory, _form.IncludeDocumentModules)
            : null;
    }

    public void Dispose()
    {
        _form.Dispose();
    }

    private sealed class OptionsForm : Form
    {
        private const int BaseContentWidth = 520;
        private const float BaseFontHeight = 15f;
        private readonly TextBox _directoryBox;
        private readonly CheckBox _includeDocumentsBox;

        internal OptionsForm(string projectName, string initialDirectory, bool initialIncludeDocuments)
        {
            Text = ImportProductInfo.ProductName;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            AutoScaleMode = AutoScaleMode.Font;
            Padding = new Padding(14);

            // Scales the layout width with the font, using float division. A font 18 pixels high
            // gives 520 × 18 / 15 = 624; at the base height of 15 the width stays 520.
            int contentWidth = (int)Math.Round(BaseContentWidth * (Font.Height / BaseFontHeight));

            var outer = new TableLayoutPanel { ColumnCount = 1, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink };
            outer.Location = new Point(Padding.Left, Padding.Top);
            // The single absolute column sets every row to contentWidth, and the rows anchored
            // left and right stretch to fill it.
            outer.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, contentWidth));

            outer.Controls.Add(NewLabel("取り込み先プロジェクト: " + projectName, 12));
            outer.Controls.Add(NewLabel("取り込み元フォルダ:", 4));

            _directoryBox = new TextBox
            {
                Anchor = AnchorStyles.Left | AnchorStyles.Right,
                Margin = new Padding(0),
                Text = initialDirectory ?? string.Empty,
            };
            var browse = new Button
            {
                Text = "参照...",
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                MinimumSize = new Size(90, 25),
                Margin = new Padding(8, 0, 0, 0),
            };
            browse.Click += (_, _) => BrowseForFolder();

            var directoryRow = new TableLayoutPanel
            {
                Anchor = AnchorStyles.Left | AnchorStyles.Right,
                ColumnCount = 2,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                Margin = new Padding(0, 0, 0, 14),
            };
            // The text box column takes all leftover width and the browse column fits the button,
            // so the path box gets whatever the button does not use.
            directoryRow.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            directoryRow.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            directoryRow.Controls.Add(_directoryBox, 0, 0);
            directoryRow.Controls.Add(browse, 1, 0);
            outer.Controls.Add(directoryRow);

            _includeDocumentsBox = new CheckBox
            {
                AutoSize = true,
                Checked = initialIncludeDocuments,
                Margin = new Padding(0, 0, 0, 2),
                Text = "ドキュメントモジュールのコードも取り込む",
            };
            outer.Controls.Add(_includeDocumentsBox);

            var help = NewLabel(
                "ThisWorkbook や Sheet1 など、既にあるシート/ブックのコードを" + Environment.NewLine +
                "ファイルの内容で置き換えます。シート自体は作成しません。",
                16);
            help.ForeColor = SystemColors.GrayText;
            help.Margin = new Padding(18, 0, 0, 16);
            outer.Controls.Add(help);

            var about = new Button
            {
                Text = "バージョン情報",
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                MinimumSize = new Size(120, 28),
                Margin = new Padding(0),
                Anchor = AnchorStyles.Left,
            };
            about.Click += (_, _) => ShowAbout();

            var next = new Button
            {
                Text = "次へ",
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                MinimumSize = new Size(110, 28),
                Margin = new Padding(0, 0, 8, 0),
                Anchor = AnchorStyles.Right,
            };
            // Next has no DialogResult of its own, so TryAccept alone decides whether the form
            // closes with OK.
            next.Click += (_, _) => TryAccept();

            // Its DialogResult closes the modal form with Cancel without any click handler.
            var exit = new Button
            {
                Text = "キャンセル",
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                MinimumSize = new Size(90, 28),
                Margin = new Padding(0),
                Anchor = AnchorStyles.Right,
                DialogResult = DialogResult.Cancel,
            };

            var buttonRow = new TableLayoutPanel
            {
                Anchor = AnchorStyles.Left | AnchorStyles.Right,
                ColumnCount = 4,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                Margin = new Padding(0),
            };
            buttonRow.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            buttonRow.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            buttonRow.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            buttonRow.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            buttonRow.Controls.Add(about, 0, 0);
            // A zero-sized spacer in the 100 percent column pushes Next and Cancel to the right
            // edge and keeps the about button at the left.
            buttonRow.Controls.Add(new Label { Width = 0, Height = 0, Margin = new Padding(0) }, 1, 0);
            buttonRow.Controls.Add(next, 2, 0);
            buttonRow.Controls.Add(exit, 3, 0);
            outer.Controls.Add(buttonRow);

            Controls.Add(outer);
            // Enter runs the same check as clicking Next, and Esc acts as Cancel.
            AcceptButton = next;
            CancelButton = exit;

            // Sized after every control is added so that PreferredSize covers all rows. The width
            // never drops below contentWidth: a preferred width of 600 with contentWidth 624 gives
            // a client width of 624 + 28 = 652.
            Size preferred = outer.PreferredSize;
            ClientSize = new Size(Math.Max(preferred.Width, contentWidth) + Padding.Horizontal,
                preferred.Height + Padding.Vertical);

            // 取り込み元が未指定（初回利用）なら、フォルダ選択を先に促す。
            if (string.IsNullOrEmpty(_directoryBox.Text))
            {
                // Deferred to Shown so that the folder browser opens only once the dialog is on
                // screen, not during construction.
                Shown += (_, _) => BrowseForFolder();
            }
        }

        /// <summary>
        /// Read on every access and trimmed, so surrounding spaces neither fail the existence check
        /// nor reach ImportOptions.
        /// </summary>
        internal string SourceDirectory => _directoryBox.Text.Trim();

        internal bool IncludeDocumentModules => _includeDocumentsBox.Checked;

        private static Label NewLabel(string text, int bottomMargin)
        {
            return new Label { AutoSize = true, Margin = new Padding(0, 0, 0, bottomMargin), Text = text };
        }

        /// <summary>
        /// Starts the browser at the typed folder only if that folder exists. A null result leaves
        /// the current text untouched.
        /// </summary>
        private void BrowseForFolder()
        {
            string? selected = UserDialogs.SelectFolder(
                "取り込み元フォルダを選択してください。",
                Directory.Exists(SourceDirectory) ? SourceDirectory : null);

            if (selected != null)
            {
                _directoryBox.Text = selected;
            }
        }

        private void ShowAbout()
        {
            AboutDialog.Show(
                ImportProductInfo.ProductName,
                ImportProductInfo.Description,
                typeof(ImportOptionsDialog).Assembly);
        }

        /// <summary>
        /// The empty check comes first so that a missing path gets its own message. Either failure
        /// keeps the dialog open for correction, and only a path that exists at this moment closes
        /// it with OK.
        /// </summary>
        private void TryAccept()
        {
            if (string.IsNullOrEmpty(SourceDirectory))
            {
                UserDialogs.ShowWarning(ImportProductInfo.ProductName, "取り込み元フォルダを指定してください。");
                return;
            }

            if (!Directory.Exists(SourceDirectory))
            {
                UserDialogs.ShowWarning(ImportProductInfo.ProductName, "指定したフォルダが見つかりません。");
                return;
            }

            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
