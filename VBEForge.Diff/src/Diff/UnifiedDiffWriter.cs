/*
 * Renders comparisons as unified diff text, one entry through Write or every entry of a result in
 * order through WriteAll. Append skips entries without a changed line, then writes --- and +++
 * headers and one @@ block per range from Hunks. AppendHunk counts each side's lines and takes
 * start numbers from StartNumber. Excluded entries have no lines and produce nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace VBEForge.Diff.Diff
{
    /// <summary>
    /// 差分を Unified Diff の体裁（git diff と同じ --- +++ と @@）のテキストにします。
    /// 変更のないモジュールは出力しません。
    /// </summary>
    public static class UnifiedDiffWriter
    {
        /// <summary>Unified Diff の前後に出す、変更のない行の数です（既定値。git diff と同じ）。</summary>
        public const int ContextLines = 3;

        /// <summary>
        /// Lines end with CRLF whatever the platform.
        /// </summary>
        private const string NewLine = "\r\n";
        private const string NullPath = "/dev/null";

        public static string Write(ModuleComparison item)
        {
            if (item == null) throw new ArgumentNullException("item");
            var builder = new StringBuilder();
            Append(builder, item);
            return builder.ToString();
        }

        public static string WriteAll(DiffResult result)
        {
            if (result == null) throw new ArgumentNullException("result");
            var builder = new StringBuilder();
            foreach (ModuleComparison item in result.Items) Append(builder, item);
            return builder.ToString();
        }

        private static void Append(StringBuilder builder, ModuleComparison item)
        {
            // A KindMismatch entry whose lines are all unchanged is skipped as well.
            if (!item.Lines.Any(line => line.Kind != DiffLineKind.Unchanged)) return; // 変更のないモジュールは出力しない

            // A missing side is written as /dev/null, as git does for added or deleted files.
            string oldPath = item.Left == null ? NullPath : "a/" + item.Name;
            string newPath = item.Right == null ? NullPath : "b/" + item.Name;
            builder.Append("--- ").Append(oldPath).Append(NewLine);
            builder.Append("+++ ").Append(newPath).Append(NewLine);

            foreach ((int start, int end) in Hunks(item.Lines))
            {
                AppendHunk(builder, item.Lines, start, end);
            }
        }

        /// <summary>
        /// 変更のある行と、その前後 ContextLines 行を含めた範囲（hunk）を返します。
        /// 範囲が重なるか接するときは一つにまとめます。
        /// </summary>
        internal static IEnumerable<(int start, int end)> Hunks(IReadOnlyList<DiffLine> lines)
        {
            // Null start means no range is open yet; end is exclusive.
            int? start = null;
            int end = 0;
            for (int i = 0; i < lines.Count; i++)
            {
                if (lines[i].Kind == DiffLineKind.Unchanged) continue;
                int hunkStart = Math.Max(0, i - ContextLines);
                int hunkEnd = Math.Min(lines.Count, i + 1 + ContextLines);
                // A new range begins only when it starts after the current end, so touching ranges
                // merge. With ContextLines 3, changes at index 2 and 9 give [0,6) and [6,13),
                // merged into [0,13); changes at 2 and 10 stay separate.
                if (start == null) start = hunkStart;
                else if (hunkStart > end)
                {
                    yield return (start.Value, end);
                    start = hunkStart;
                }
                end = hunkEnd;
            }
            if (start != null) yield return (start.Value, end);
        }

        private static void AppendHunk(StringBuilder builder, IReadOnlyList<DiffLine> lines, int start, int end)
        {
            List<DiffLine> hunkLines = lines.Skip(start).Take(end - start).ToList();
            // Unchanged and deleted lines count toward the old side, unchanged and inserted toward
            // the new.
            int oldCount = hunkLines.Count(line => line.Left != null);
            int newCount = hunkLines.Count(line => line.Right != null);

            int oldStart = StartNumber(lines, start, end, line => line.Left);
            int newStart = StartNumber(lines, start, end, line => line.Right);
            builder.Append("@@ -").Append(Range(oldStart, oldCount))
                .Append(" +").Append(Range(newStart, newCount)).Append(" @@")
                .Append(NewLine);

            foreach (DiffLine line in hunkLines)
            {
                char prefix = line.Kind == DiffLineKind.Deleted ? '-' : line.Kind == DiffLineKind.Inserted ? '+' : ' ';
                builder.Append(prefix).Append(line.Text).Append(NewLine);
            }
        }

        private static int StartNumber(IReadOnlyList<DiffLine> lines, int start, int end, Func<DiffLine, CodeLine> side)
        {
            for (int i = start; i < end; i++)
            {
                CodeLine code = side(lines[i]);
                if (code != null) return code.Number;
            }
            // If the hunk has no line on this side, as in a pure insertion, the last earlier line
            // on that side supplies the number; with none at all the result is 0, giving -0,0 for
            // a module found only on the right.
            for (int i = start - 1; i >= 0; i--)
            {
                CodeLine code = side(lines[i]);
                if (code != null) return code.Number;
            }
            return 0;
        }

        private static string Range(int start, int count)
        {
            // A count of 1 omits the count, as in 5; other counts, including 0, are written as 5,0
            // or 5,3.
            return count == 1 ? start.ToString() : start.ToString() + "," + count;
        }
    }
}
