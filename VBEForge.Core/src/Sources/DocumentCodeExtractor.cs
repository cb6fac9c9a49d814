/*
 * Normalizes line endings and strips the VBE header block and then the export banner from the top.
 * It then removes attribute lines anywhere, trims the surrounding blank lines and rejoins the rest
 * with CRLF. All helpers edit one shared mutable list, and the order matters: each top-of-file
 * removal looks only at the first non-blank line left by the step before, so the banner is
 * recognised only once the header has gone.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VBEForge.Core.Sources
{
    /// <summary>
    /// Excel 文書モジュールの .cls 本文から、取り込みに有効なコードだけを取り出す。
    /// 先頭の VERSION ... BEGIN ... END ブロック、VBE Forge Export の注釈帯、
    /// Attribute 行、前後の空行を除く。
    /// </summary>
    public static class DocumentCodeExtractor
    {
        /// <summary>
        /// Document .cls content with the header block, export banner and attribute
        /// lines removed, joined with CRLF.
        /// </summary>
        public static string Extract(string content)
        {
            if (string.IsNullOrEmpty(content))
            {
                return string.Empty;
            }

            // CRLF is replaced first and any lone CR afterwards, so "a\r\nb\rc" splits into three
            // lines rather than four.
            List<string> lines = content.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n').ToList();

            // VBE の書き出し先頭には VERSION ... BEGIN ... END の枠がある。
            RemoveHeaderBlock(lines);

            // Export が先頭へ挿入する注釈帯を除く。
            RemoveExportBanner(lines);
            // Attribute lines are removed wherever they appear, not only at the top; blank lines
            // inside the code are kept.
            lines.RemoveAll(IsAttributeLine);
            TrimBlankLines(lines);
            return string.Join("\r\n", lines);
        }

        // 最初の空でない行が VERSION で始まるとき、その行から対応する END までを除く。
        // BEGIN ... END が続かなければ VERSION 行だけを除く。
        private static void RemoveHeaderBlock(List<string> lines)
        {
            int first = FirstNonBlank(lines);
            if (first < 0 || !lines[first].TrimStart().StartsWith("VERSION ", StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            int end = FindBlockEnd(lines, first + 1);
            if (end < 0)
            {
                lines.RemoveAt(first);
                return;
            }

            lines.RemoveRange(first, end - first + 1);
        }

        // 枠は入れ子を取りうるため、BEGIN と END を数えて
        // 対応する END の行を返す。見つからなければ -1。
        private static int FindBlockEnd(List<string> lines, int start)
        {
            int depth = 0;
            for (int i = start; i < lines.Count; i++)
            {
                string trimmed = lines[i].Trim();
                if (trimmed.Length == 0)
                {
                    continue;
                }

                if (IsBlockBegin(trimmed))
                {
                    depth++;
                    continue;
                }

                if (IsBlockEnd(trimmed))
                {
                    depth--;
                    if (depth == 0)
                    {
                        return i;
                    }

                    continue;
                }

                if (depth == 0)
                {
                    return -1;
                }
            }

            return -1;
        }

        /// <summary>
        /// Matches a bare BEGIN, or a line that starts with Begin or BeginProperty followed by a
        /// space, ignoring case.
        /// </summary>
        private static bool IsBlockBegin(string trimmed)
        {
            return trimmed.Equals("BEGIN", StringComparison.OrdinalIgnoreCase)
                || trimmed.StartsWith("Begin ", StringComparison.OrdinalIgnoreCase)
                || trimmed.StartsWith("BeginProperty ", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Only the exact words END or EndProperty close a block, ignoring case; a line such as End
        /// Sub does not.
        /// </summary>
        private static bool IsBlockEnd(string trimmed)
        {
            return trimmed.Equals("END", StringComparison.OrdinalIgnoreCase)
                || trimmed.Equals("EndProperty", StringComparison.OrdinalIgnoreCase);
        }

        // 先頭の '==== 行から次の '==== 行までの注釈帯に製品行が含まれていれば、
        // その帯を除く。製品行が無ければ利用者のコメントとして残す。
        private static void RemoveExportBanner(List<string> lines)
        {
            int first = FirstNonBlank(lines);
            if (first < 0 || !IsBannerRule(lines[first]))
            {
                return;
            }

            // Without a closing rule line nothing is removed, even when the product line is
            // present.
            int closing = lines.FindIndex(first + 1, IsBannerRule);
            if (closing < 0)
            {
                return;
            }

            // The product-line check is ordinal and case-sensitive, and it covers both rule lines
            // and everything between them.
            bool isExportBanner = lines.Skip(first).Take(closing - first + 1)
                .Any(line => line.IndexOf(SourceFileParser.ExportBannerProductLine, StringComparison.Ordinal) >= 0);
            if (!isExportBanner)
            {
                return;
            }

            lines.RemoveRange(first, closing - first + 1);
        }

        /// <summary>
        /// True for a comment whose text, after the apostrophes and spaces, starts with four equals
        /// signs; '==== and '  ========= both count.
        /// </summary>
        private static bool IsBannerRule(string line)
        {
            string trimmed = line.Trim();
            return trimmed.StartsWith("'", StringComparison.Ordinal)
                && trimmed.TrimStart('\'', ' ').StartsWith("====", StringComparison.Ordinal);
        }

        private static bool IsAttributeLine(string line)
        {
            return line.TrimStart().StartsWith("Attribute ", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Whitespace-only lines count as blank; returns -1 when every line is blank.
        /// </summary>
        private static int FirstNonBlank(List<string> lines)
        {
            return lines.FindIndex(line => line.Trim().Length > 0);
        }

        private static void TrimBlankLines(List<string> lines)
        {
            while (lines.Count > 0 && lines[0].Trim().Length == 0)
            {
                lines.RemoveAt(0);
            }

            while (lines.Count > 0 && lines[lines.Count - 1].Trim().Length == 0)
            {
                lines.RemoveAt(lines.Count - 1);
            }
        }
    }
}
