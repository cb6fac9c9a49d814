/*
 * Shared colour palette and font factory for the dark-themed dialogs. The colours are parsed once
 * from HTML hex notation when the class is initialised, and fonts are created on demand.
 */
using System.Drawing;
using System.Windows.Forms;

namespace VBEForge.Core.Ui
{
    // ダーク基調のブランド テーマ (配色とフォント)。
    public static class BrandTheme
    {
        // Obsidian Dark palette
        public static readonly Color Background = ColorTranslator.FromHtml("#0A0F1E");
        public static readonly Color Surface = ColorTranslator.FromHtml("#111827");

        public static readonly Color Border = ColorTranslator.FromHtml("#1E3058");
        public static readonly Color Accent = ColorTranslator.FromHtml("#00D4FF");

        // Primary ボタン面背景の前景色。Accent 面上のため深色 UI でも暗色で固定する。
        public static readonly Color AccentForeground = ColorTranslator.FromHtml("#0A0F1E");
        public static readonly Color AccentDim = ColorTranslator.FromHtml("#00A8CC");
        public static readonly Color TextStrong = ColorTranslator.FromHtml("#FFFFFF");
        public static readonly Color TextPrimary = ColorTranslator.FromHtml("#CDD5E0");
        public static readonly Color TextMuted = ColorTranslator.FromHtml("#6B7A99");

        /// <summary>
        /// Returns a new Font in the first installed family from FontCandidates, checked in list
        /// order on every call. The caller owns the returned font and must dispose it, as AboutForm
        /// does through Track.
        /// </summary>
        public static Font CreateFont(float size, FontStyle style = FontStyle.Regular)
        {
            foreach (string familyName in FontCandidates)
            {
                if (IsInstalled(familyName))
                {
                    return new Font(familyName, size, style, GraphicsUnit.Point);
                }
            }

            // どの候補ファミリーも無い環境では既定フォントへ落とす。
            return new Font(Control.DefaultFont.FontFamily, size, style, GraphicsUnit.Point);
        }

        /// <summary>
        /// A family counts as installed when constructing it does not throw ArgumentException,
        /// which FontFamily raises for an unknown name. The probe instance is disposed at once.
        /// </summary>
        private static bool IsInstalled(string familyName)
        {
            try
            {
                using (new FontFamily(familyName))
                {
                    return true;
                }
            }
            catch (System.ArgumentException)
            {
                return false;
            }
        }

        /// <summary>
        /// Ordered by preference; the first entry found on the machine wins, and the default
        /// control font is used if none is found.
        /// </summary>
        private static readonly string[] FontCandidates = new[]
        {
            "Noto Sans JP",
            "Noto Sans CJK JP",
            "Yu Gothic UI",
            "Meiryo UI",
            "メイリオ",
            "MS UI Gothic"
        };
    }
}
