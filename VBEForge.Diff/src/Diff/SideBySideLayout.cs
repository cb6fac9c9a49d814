/*
 * Rearranges a flat diff into rows. Consecutive Deleted and Inserted lines are collected in two
 * pending lists until an Unchanged line or the end, then paired index by index. Each Unchanged
 * line becomes one row with both sides.
 */
using System.Collections.Generic;

namespace VBEForge.Diff.Diff
{
    /// <summary>
    /// 左右並列表示の一行です。片方の行が無いときはもう片方だけを表示し、相手側は空欄になります。
    /// </summary>
    public sealed class SideBySideRow
    {
        public SideBySideRow(CodeLine left, CodeLine right, bool isChange)
        {
            Left = left;
            Right = right;
            IsChange = isChange;
        }

        public CodeLine Left { get; }
        public CodeLine Right { get; }
        /// <summary>削除または追加された行（差分）であることを表します。</summary>
        public bool IsChange { get; }
    }

    /// <summary>
    /// Unified 形式の差分を、左右並列表示の行に並べ替えます。
    /// 続いた削除の塊と追加の塊を先頭から一行ずつ組にし、余りは片方だけの行になります。
    /// </summary>
    public static class SideBySideLayout
    {
        public static IReadOnlyList<SideBySideRow> Build(IReadOnlyList<DiffLine> lines)
        {
            var rows = new List<SideBySideRow>(lines.Count);
            var deleted = new List<CodeLine>();
            var inserted = new List<CodeLine>();

            foreach (DiffLine line in lines)
            {
                // Only Unchanged lines close a block, so D1, I1, D2, I2 still pair as (D1,I1) and
                // (D2,I2).
                switch (line.Kind)
                {
                    case DiffLineKind.Deleted:
                        deleted.Add(line.Left);
                        break;
                    case DiffLineKind.Inserted:
                        inserted.Add(line.Right);
                        break;
                    default:
                        Flush(rows, deleted, inserted);
                        rows.Add(new SideBySideRow(line.Left, line.Right, false));
                        break;
                }
            }
            // Flushes a change block left at the end of the list.
            Flush(rows, deleted, inserted);
            return rows;
        }

        private static void Flush(List<SideBySideRow> rows, List<CodeLine> deleted, List<CodeLine> inserted)
        {
            // The longer list sets the row count; two deleted and one inserted give (D1,I1) and
            // (D2, empty right).
            int count = System.Math.Max(deleted.Count, inserted.Count);
            for (int i = 0; i < count; i++)
            {
                rows.Add(new SideBySideRow(
                    i < deleted.Count ? deleted[i] : null,
                    i < inserted.Count ? inserted[i] : null,
                    true));
            }
            // Clearing lets the next block reuse both lists.
            deleted.Clear();
            inserted.Clear();
        }
    }
}
