/*
 * Compares two line lists after turning each line into a key with CodeNormalizer.KeyOf, so the
 * options alone decide which lines count as equal. Compute trims the common prefix and suffix,
 * hands the middle to AddMiddle, and emits prefix, middle and suffix in that order. AddMiddle runs
 * FindShortestPath forward, which copies the furthest x per diagonal after each edit distance,
 * then walks those copies back from the end to rebuild the edit script.
 */
using System;
using System.Collections.Generic;

namespace VBEForge.Diff.Diff
{
    /// <summary>
    /// Unchanged lines carry both sides, Deleted only the left and Inserted only the right line.
    /// </summary>
    public enum DiffLineKind
    {
        Unchanged,
        Deleted,
        Inserted
    }

    /// <summary>
    /// 二つの行の列を、行の Diff で比較します。
    /// アルゴリズムは Myers の最短編集スクリプトです。DP 表を持たないため大きなモジュールでも
    /// メモリが爆発しません。編集距離を予算で打ち切るので、極端に違うだけのモジュールで時間も
    /// 無制限にはなりません。予算を超えたら、同じでなかった行を「同じ行」として対応づけた的外れな
    /// 差分を見せるのではなく、全行削除／全行追加の差分を作ります。
    /// </summary>
    public static class LineDiff
    {
        /// <summary>Myers の探索を打ち切る編集距離の上限です。</summary>
        internal const int MaxEditDistance = 2000;

        public static IReadOnlyList<DiffLine> Compute(IReadOnlyList<CodeLine> left, IReadOnlyList<CodeLine> right, DiffOptions options)
        {
            if (left == null) throw new ArgumentNullException("left");
            if (right == null) throw new ArgumentNullException("right");
            if (options == null) throw new ArgumentNullException("options");

            string[] a = Keys(left, options);
            string[] b = Keys(right, options);

            // Trimmed lines never enter the Myers search, so a module edited in one place leaves
            // only a short middle to search.
            int prefix = 0;
            while (prefix < a.Length && prefix < b.Length && a[prefix] == b[prefix]) prefix++;
            // The suffix is bounded by each length minus the prefix so the two never overlap; for
            // left A,A and right A the prefix is 1 and the suffix 0.
            int suffix = 0;
            while (suffix < a.Length - prefix && suffix < b.Length - prefix
                   && a[a.Length - 1 - suffix] == b[b.Length - 1 - suffix]) suffix++;

            var result = new List<DiffLine>(Math.Max(a.Length, b.Length));
            for (int i = 0; i < prefix; i++) result.Add(new DiffLine(DiffLineKind.Unchanged, left[i], right[i]));
            AddMiddle(result, left, right, a, b, prefix, a.Length - suffix, prefix, b.Length - suffix);
            for (int i = suffix; i > 0; i--)
                result.Add(new DiffLine(DiffLineKind.Unchanged, left[a.Length - i], right[b.Length - i]));
            return result;
        }

        private static string[] Keys(IReadOnlyList<CodeLine> lines, DiffOptions options)
        {
            var keys = new string[lines.Count];
            for (int i = 0; i < keys.Length; i++) keys[i] = CodeNormalizer.KeyOf(lines[i].Text, options);
            return keys;
        }

        /// <summary>左の aStart から aEnd の手前までと、右の bStart から bEnd の手前までを比較し、差分行を result の末尾に入れます。</summary>
        private static void AddMiddle(List<DiffLine> result, IReadOnlyList<CodeLine> left, IReadOnlyList<CodeLine> right,
                                      string[] a, string[] b, int aStart, int aEnd, int bStart, int bEnd)
        {
            int n = aEnd - aStart;
            int m = bEnd - bStart;
            if (n == 0 && m == 0) return;

            var snapshots = FindShortestPath(a, b, aStart, bStart, n, m);
            if (snapshots == null)
            {
                // 予算を超えた。対応づけを作らない。
                for (int i = aStart; i < aEnd; i++) result.Add(new DiffLine(DiffLineKind.Deleted, left[i], null));
                for (int j = bStart; j < bEnd; j++) result.Add(new DiffLine(DiffLineKind.Inserted, null, right[j]));
                return;
            }

            var backward = new List<DiffLine>();
            // Backtracking starts at the end point (n,m), counted from aStart and bStart.
            int x = n, y = m;
            // The copy count minus one is the edit distance found. Example: left A,B,C and right
            // A,X,C trim to B versus X; the search ends at d=2, and backtracking yields Deleted B
            // then Inserted X between the unchanged A and C.
            for (int d = snapshots.Count - 1; d > 0; d--)
            {
                int[] v = snapshots[d - 1];
                int k = x - y;
                // Repeats the forward step's choice using the copy taken after round d-1: on
                // diagonal -d the step can only come from k+1, on diagonal d only from k-1,
                // otherwise from the neighbour that reached the larger x.
                int prevK = (k == -d || (k != d && At(v, d - 1, k - 1) < At(v, d - 1, k + 1))) ? k + 1 : k - 1;
                int xStart = At(v, d - 1, prevK);
                int yStart = xStart - prevK;

                while (x > xStart && y > yStart) // 対角線（変更なし）
                {
                    backward.Add(new DiffLine(DiffLineKind.Unchanged, left[aStart + x - 1], right[bStart + y - 1]));
                    x--;
                    y--;
                }
                // A step from k+1 advanced y, inserting right line yStart; a step from k-1
                // advanced x, deleting left line xStart.
                if (prevK == k + 1) backward.Add(new DiffLine(DiffLineKind.Inserted, null, right[bStart + yStart]));
                else backward.Add(new DiffLine(DiffLineKind.Deleted, left[aStart + xStart], null));
                x = xStart;
                y = yStart;
            }
            while (x > 0 && y > 0) // 先頭の対角線
            {
                backward.Add(new DiffLine(DiffLineKind.Unchanged, left[aStart + x - 1], right[bStart + y - 1]));
                x--;
                y--;
            }
            backward.Reverse();
            result.AddRange(backward);
        }

        /// <summary>
        /// 編集距離 d を 0 から順に増やして探索し、d ごとの終わりに各対角線の最大 x を写し取ります。
        /// 写しは経路をたどり直すのに使います。上限までに終点へ届かなければ null を返します。
        /// </summary>
        private static List<int[]> FindShortestPath(string[] a, string[] b, int aStart, int bStart, int n, int m)
        {
            // Deleting all n and inserting all m always reaches the end, so null is possible only
            // when n+m exceeds MaxEditDistance.
            int max = Math.Min(n + m, MaxEditDistance);
            // This offset and length keep offset+k-1 and offset+k+1 in range for every k from -max
            // to max: the lowest index is 0, the highest 2*max+2.
            int offset = max + 1;
            var v = new int[2 * max + 3];
            var snapshots = new List<int[]>();

            for (int d = 0; d <= max; d++)
            {
                for (int k = -d; k <= d; k += 2)
                {
                    int x = (k == -d || (k != d && v[offset + k - 1] < v[offset + k + 1]))
                        ? v[offset + k + 1]
                        : v[offset + k - 1] + 1;
                    int y = x - k;

                    while (x < n && y < m && a[aStart + x] == b[bStart + y]) // 対角線（変更なし）
                    {
                        x++;
                        y++;
                    }
                    v[offset + k] = x;

                    if (x >= n && y >= m)
                    {
                        // The final round's copy is added too, so AddMiddle can take the edit
                        // distance from the copy count.
                        snapshots.Add(Snapshot(v, offset, d));
                        return snapshots;
                    }
                }
                snapshots.Add(Snapshot(v, offset, d));
            }
            return null; // 予算を超えた
        }

        /// <summary>
        /// Each copy holds diagonals -d to d at index k+d, as At reads them; for d up to 2000 the
        /// copies total 2001 squared, about four million ints, instead of an n by m table.
        /// </summary>
        private static int[] Snapshot(int[] v, int offset, int d)
        {
            var copy = new int[2 * d + 1];
            Array.Copy(v, offset - d, copy, 0, copy.Length);
            return copy;
        }

        private static int At(int[] snapshot, int d, int k)
        {
            return snapshot[k + d];
        }
    }
}
