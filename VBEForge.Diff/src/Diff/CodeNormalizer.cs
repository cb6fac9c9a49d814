/*
 * Splits source text into numbered lines and builds per-line comparison keys from DiffOptions.
 * Blank lines at either end are dropped, but the remaining lines keep their original 1-based
 * numbers, so numbers still point at the real source position.
 */
using System.Collections.Generic;

namespace VBEForge.Diff.Diff
{
    /// <summary>コードを比較できる形にする。</summary>
    public static class CodeNormalizer
    {
        /// <summary>改行（CRLF / CR / LF）で行に区切る。</summary>
        public static IReadOnlyList<CodeLine> SplitLines(string? code)
        {
            if (string.IsNullOrEmpty(code)) return new CodeLine[0];

            // CRLF is replaced first so it counts as one break, not two; for example "a\r\nb\rc"
            // becomes "a\nb\nc" and splits into three parts.
            string normalized = code!.Replace("\r\n", "\n").Replace('\r', '\n');
            string[] parts = normalized.Split('\n');

            // 前後の空行は比較から外す。行番号は元の位置のまま。
            int first = 0;
            while (first < parts.Length && IsBlank(parts[first])) first++;
            // If every part is blank, first reaches parts.Length, last stops at first - 1, and the
            // list stays empty. For "\n\nx\n", only "x" is kept, with number 3.
            int last = parts.Length - 1;
            while (last >= first && IsBlank(parts[last])) last--;

            var lines = new List<CodeLine>(System.Math.Max(0, last - first + 1));
            for (int index = first; index <= last; index++)
            {
                lines.Add(new CodeLine(index + 1, parts[index]));
            }
            return lines;
        }

        /// <summary>比較にだけ使う比較キー。表示や置き換えには使わない。</summary>
        public static string KeyOf(string text, DiffOptions options)
        {
            // Only spaces and tabs are trimmed, and only at the end; case is folded with invariant
            // upper-casing.
            string key = options.IgnoreTrailingWhitespace ? text.TrimEnd(' ', '\t') : text;
            return options.IgnoreCase ? key.ToUpperInvariant() : key;
        }

        private static bool IsBlank(string line) => line.Trim().Length == 0;
    }
}
