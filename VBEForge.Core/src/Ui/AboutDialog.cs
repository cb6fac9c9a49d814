using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace VBEForge.Core.Ui
{
    // 製品概要を表示するモーダル ダイアログ。
    //
    // 使い方: ボタンのクリック ハンドラから AboutDialog.Show で呼ぶだけ。製品名と説明は
    // 呼び出し側が渡し、バージョンは指定のアセンブリ (省略時は呼び出し元) から取る。
    public static class AboutDialog
    {
        public static void Show(string productName, string description = null, Assembly assembly = null)
        {
            // When no assembly is given, Assembly.GetCallingAssembly is evaluated inside Show, so
            // it names the assembly whose code called Show. The using block disposes the form, and
            // with it the tracked fonts, once the dialog closes.
            using (var dialog = new AboutForm(productName, description, assembly ?? Assembly.GetCallingAssembly()))
            {
                dialog.ShowDialog();
            }
        }

        private static string GetVersionText(Assembly assembly)
        {
            // 表示はメジャー.マイナー.ビルドの 3 部に揃える。
            Version version = assembly.GetName().Version;
            return version == null
                ? "0.0.0"
                : string.Format("{0}.{1}.{2}", version.Major, version.Minor, version.Build);
        }

        private sealed class AboutForm : Form
        {
            /// <summary>
            /// The content column is never narrower than MinimumContentWidth, and a description
            /// wraps at MaximumContentWidth.
            /// </summary>
            private const int MinimumContentWidth = 380;
            private const int MaximumContentWidth = 460;

            /// <summary>
            /// Fonts created for this form and disposed with it; the labels, link and button share
            /// these instances rather than owning copies.
            /// </summary>
            private readonly System.Collections.Generic.List<Font> _fonts = new System.Collections.Generic.List<Font>();

            internal AboutForm(string productName, string description, Assembly assembly)
            {
                Font bodyFont = Track(BrandTheme.CreateFont(9f));
                Font titleFont = Track(BrandTheme.CreateFont(15f, FontStyle.Bold));
                Font versionFont = Track(BrandTheme.CreateFont(9f));
                Font captionFont = Track(BrandTheme.CreateFont(8.5f));

                Text = "バージョン情報";
                FormBorderStyle = FormBorderStyle.FixedDialog;
                StartPosition = FormStartPosition.CenterParent;
                MinimizeBox = false;
                MaximizeBox = false;
                ShowInTaskbar = false;
                AutoScaleMode = AutoScaleMode.Font;
                Font = bodyFont;
                BackColor = BrandTheme.Background;
                ForeColor = BrandTheme.TextPrimary;
                Padding = new Padding(24, 22, 24, 20);

                // The panel is not docked, so it is placed at the padding offset by hand. The
                // client size computed at the end adds the same padding on the right and bottom.
                TableLayoutPanel layout = new TableLayoutPanel
                {
                    ColumnCount = 1,
                    AutoSize = true,
                    AutoSizeMode = AutoSizeMode.GrowAndShrink,
                    BackColor = Color.Transparent,
                    Location = new Point(Padding.Left, Padding.Top),
                    MinimumSize = new Size(MinimumContentWidth, 0)
                };
                layout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
                layout.Controls.Add(NewLabel(productName, titleFont, BrandTheme.TextStrong, 4));
                layout.Controls.Add(NewLabel("Version " + GetVersionText(assembly), versionFont, BrandTheme.Accent, 12));

                if (!string.IsNullOrEmpty(description))
                {
                    Label descriptionLabel = NewLabel(description, bodyFont, BrandTheme.TextPrimary, 16);
                    // A height of 0 leaves the height unlimited, so the auto-sized label wraps
                    // long text at this width and grows downward.
                    descriptionLabel.MaximumSize = new Size(MaximumContentWidth, 0);
                    layout.Controls.Add(descriptionLabel);
                }

                // 区切り線は高さ 1 px のパネルで描く。
                layout.Controls.Add(new Panel
                {
                    Anchor = AnchorStyles.Left | AnchorStyles.Right,
                    BackColor = BrandTheme.Border,
                    Height = 1,
                    Margin = new Padding(0, 0, 0, 16),
                    Width = MinimumContentWidth
                });

                layout.Controls.Add(NewLabel("サンプル・ソフトウェア株式会社", bodyFont, BrandTheme.TextStrong, 3));
                layout.Controls.Add(NewLabel("山田太郎", bodyFont, BrandTheme.TextPrimary, 6));

                LinkLabel website = new LinkLabel
                {
                    ActiveLinkColor = BrandTheme.TextStrong,
                    AutoSize = true,
                    BackColor = Color.Transparent,
                    Font = bodyFont,
                    LinkBehavior = LinkBehavior.HoverUnderline,
                    LinkColor = BrandTheme.Accent,
                    Margin = new Padding(0, 0, 0, 14),
                    Text = "https://www.vendor.example",
                    VisitedLinkColor = BrandTheme.Accent
                };
                // Clicking the link goes through OpenWebSite, which turns a failure to launch into
                // an information message.
                website.LinkClicked += (object sender, LinkLabelLinkClickedEventArgs args) => OpenWebSite();
                layout.Controls.Add(website);

                layout.Controls.Add(NewLabel("Copyright (C) 2026 サンプル・ソフトウェア株式会社", captionFont, BrandTheme.TextMuted, 18));

                Button okButton = new Button
                {
                    Anchor = AnchorStyles.Right,
                    AutoSize = true,
                    AutoSizeMode = AutoSizeMode.GrowAndShrink,
                    BackColor = BrandTheme.Accent,
                    DialogResult = DialogResult.OK,
                    FlatStyle = FlatStyle.Flat,
                    Font = bodyFont,
                    ForeColor = BrandTheme.AccentForeground,
                    Margin = new Padding(0),
                    MinimumSize = new Size(100, 30),
                    Text = "OK",
                    UseVisualStyleBackColor = false
                };
                okButton.FlatAppearance.BorderSize = 0;
                okButton.FlatAppearance.MouseOverBackColor = BrandTheme.TextStrong;
                okButton.FlatAppearance.MouseDownBackColor = BrandTheme.AccentDim;
                layout.Controls.Add(okButton);

                Controls.Add(layout);
                // Enter and Esc both press the OK button, and its DialogResult closes the modal
                // dialog.
                AcceptButton = okButton;
                CancelButton = okButton;

                // Example: a preferred layout of 300 by 250 gives a width of max(300, 380) + 48 =
                // 428 and a height of 250 + 42 = 292. Here 48 and 42 are the horizontal and
                // vertical padding totals.
                Size preferred = layout.PreferredSize;
                int clientWidth = Math.Max(preferred.Width, MinimumContentWidth) + Padding.Horizontal;
                ClientSize = new Size(clientWidth, preferred.Height + Padding.Vertical);
            }

            /// <summary>
            /// Disposes every tracked font when the form is disposed, then lets the base class
            /// dispose the controls.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    foreach (Font font in _fonts)
                    {
                        font.Dispose();
                    }

                    _fonts.Clear();
                }

                base.Dispose(disposing);
            }

            /// <summary>
            /// Records a font for disposal and returns it unchanged, so creating and tracking a
            /// font fit in one expression.
            /// </summary>
            private Font Track(Font font)
            {
                _fonts.Add(font);
                return font;
            }

            /// <summary>
            /// Creates a transparent, auto-sized label whose bottom margin sets the gap to the next
            /// row.
            /// </summary>
            private static Label NewLabel(string text, Font font, Color foreColor, int bottomMargin)
            {
                return new Label
                {
                    AutoSize = true,
                    BackColor = Color.Transparent,
                    Font = font,
                    ForeColor = foreColor,
                    Margin = new Padding(0, 0, 0, bottomMargin),
                    Text = text
                };
            }

            /// <summary>
            /// Any exception from starting the default handler for the address is caught. The
            /// information message that follows repeats the address, so it can still be opened by
            /// hand.
            /// </summary>
            private void OpenWebSite()
            {
                try
                {
                    System.Diagnostics.Process.Start("https://www.vendor.example");
                }
                catch (System.Exception)
                {
                    UserDialogs.ShowInfo("バージョン情報", "Webサイトを開けませんでした。\r\n\r\nhttps://www.vendor.example");
                }
            }
        }
    }
}
