/*
 * Turns the Diff layer's status and component-kind values into the Japanese texts the dialogs
 * show, builds the remark column for one comparison row, and picks the font for code text. Apart
 * from three fixed background colours, nothing here holds state.
 */
using System;
using System.Drawing;
using VBEForge.Diff.Diff;
using VBEForge.Core.Vbe;

namespace VBEForge.Diff.UI
{
    // 表示用の文言と色をまとめる。状態値そのものは Diff 側に保つ。
    internal static class DiffLabels
    {
        /// <summary>
        /// Fixed light RGB tints, built once when the class is first used and shared by every
        /// caller.
        /// </summary>
        internal static readonly Color DeletedBack = Color.FromArgb(255, 227, 227);
        internal static readonly Color InsertedBack = Color.FromArgb(224, 245, 224);
        internal static readonly Color EmptyBack = Color.FromArgb(240, 240, 240);

        /// <summary>
        /// Any status without a label falls back to its enum name, so a new value still shows
        /// readable text.
        /// </summary>
        internal static string Of(ModuleStatus status)
        {
            switch (status)
            {
                case ModuleStatus.Same:
                    return "同一";
                case ModuleStatus.Modified:
                    return "変更あり";
                case ModuleStatus.KindMismatch:
                    return "種別が異なる";
                case ModuleStatus.LeftOnly:
                    return "現在のプロジェクトにだけある";
                case ModuleStatus.RightOnly:
                    return "比較相手にだけある";
                case ModuleStatus.Excluded:
                    return "比較しない";
                default:
                    return status.ToString();
            }
        }

        /// <summary>
        /// Any kind outside the five listed maps to the unknown label.
        /// </summary>
        internal static string Of(VbeComponentType kind)
        {
            switch (kind)
            {
                case VbeComponentType.StandardModule:
                    return "標準モジュール";
                case VbeComponentType.ClassModule:
                    return "クラス";
                case VbeComponentType.UserForm:
                    return "UserForm";
                case VbeComponentType.Document:
                    return "ドキュメント";
                case VbeComponentType.ActiveXDesigner:
                    return "ActiveX デザイナー";
                default:
                    return "不明";
            }
        }

        /// <summary>
        /// An explicit Reason always wins. Otherwise only a kind mismatch with both sides present
        /// gets a remark, which puts the current side's kind next to the other side's, for example
        /// standard module against class. Every other row gets an empty string, not null.
        /// </summary>
        internal static string Remark(ModuleComparison item)
        {
            if (item.Reason != null)
            {
                return item.Reason;
            }
            if (item.Status == ModuleStatus.KindMismatch && item.Left != null && item.Right != null)
            {
                return "現在: " + Of(item.Left.Kind) + " / 比較相手: " + Of(item.Right.Kind);
            }
            return string.Empty;
        }

        internal static Font CreateCodeFont(float size)
        {
            // VBE と新規モジュールの既定フォントに合わせる。無ければ等幅に逃がす。
            string[] candidates = { "MS Gothic", "Consolas" };
            foreach (string name in candidates)
            {
                try
                {
                    // Constructing the family throws ArgumentException when the font is not
                    // installed. The probe is needed because the Font constructor silently
                    // substitutes a default family for a missing name. The probe is disposed at
                    // once.
                    using (new FontFamily(name))
                    {
                    }
                    return new Font(name, size);
                }
                catch (ArgumentException)
                {
                    // 無いフォント
                }
            }
            // Reached only when no candidate is installed.
            return new Font(FontFamily.GenericMonospace, size);
        }
    }
}
