/*
 * Pairs two module lists by name. Each side is first reduced to one module per name, with later
 * duplicates turned into Excluded entries. Modules on both sides are then line-diffed, and modules
 * on one side become all-deleted or all-inserted entries. Everything is finally sorted by name
 * ignoring case, with Excluded entries moved behind the others of the same name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VBEForge.Diff.Diff
{
    /// <summary>
    /// 名前でモジュールを対応づけて比較します。名前は大文字と小文字を区別せずに比べます。
    /// 同じ側に同じ名前のモジュールが重ねてあるときは、二件目以降を比較せず、
    /// 状態 Excluded の項目として理由を添えて一覧に載せます。
    /// </summary>
    public static class ModuleMatcher
    {
        public static DiffResult Compare(string leftName, IReadOnlyList<SourceModule> left,
                                         string rightName, IReadOnlyList<SourceModule> right, DiffOptions options)
        {
            if (left == null) throw new ArgumentNullException("left");
            if (right == null) throw new ArgumentNullException("right");
            if (options == null) throw new ArgumentNullException("options");

            var items = new List<ModuleComparison>();
            Dictionary<string, SourceModule> leftByName = TakeFirstByName(left, items, true);
            Dictionary<string, SourceModule> rightByName = TakeFirstByName(right, items, false);

            foreach (SourceModule m in leftByName.Values)
            {
                SourceModule other;
                // Lookup ignores case, so Module1 and MODULE1 pair up and the entry takes the left
                // module's name.
                if (rightByName.TryGetValue(m.Name, out other)) items.Add(CompareModules(m, other, options));
                else items.Add(OneSided(m.Name, ModuleStatus.LeftOnly, m, null));
            }
            foreach (SourceModule m in rightByName.Values)
            {
                if (!leftByName.ContainsKey(m.Name)) items.Add(OneSided(m.Name, ModuleStatus.RightOnly, null, m));
            }

            // 一覧は名前順にし、同じ名前の中では比較しなかった項目を後ろに置きます。
            List<ModuleComparison> sorted = items
                .OrderBy(item => item.Name, StringComparer.OrdinalIgnoreCase)
                .ThenBy(item => item.Status == ModuleStatus.Excluded ? 1 : 0)
                .ToList();
            // OrderBy and ThenBy are stable, so Excluded entries of one name keep insertion order,
            // left duplicates before right ones.
            return new DiffResult(leftName, rightName, sorted);
        }

        /// <summary>
        /// 名前ごとに最初のモジュールを残します。
        /// 二件目以降は比較せず、理由を添えた Excluded の項目として items に加えます。
        /// </summary>
        private static Dictionary<string, SourceModule> TakeFirstByName(IReadOnlyList<SourceModule> modules,
                                                                        List<ModuleComparison> items, bool isLeft)
        {
            var byName = new Dictionary<string, SourceModule>(StringComparer.OrdinalIgnoreCase);
            foreach (SourceModule m in modules)
            {
                SourceModule first;
                // The first module in list order wins; two left modules named Module1 with origins
                // give one compared module and one Excluded entry whose reason names the first
                // one's origin.
                if (byName.TryGetValue(m.Name, out first))
                {
                    string reason = m.Origin == null
                        ? "同じ名前のモジュールがあるため比較しません"
                        : first.Origin + " と名前が重複するため比較しません";
                    // The Excluded entry sits on its own side and has no lines, so both counts are
                    // zero and HasDifference is false.
                    items.Add(new ModuleComparison(m.Name, ModuleStatus.Excluded,
                        isLeft ? m : null, isLeft ? null : m, Array.Empty<DiffLine>(), reason));
                }
                else byName.Add(m.Name, m);
            }
            return byName;
        }

        private static ModuleComparison CompareModules(SourceModule left, SourceModule right, DiffOptions options)
        {
            IReadOnlyList<DiffLine> lines = LineDiff.Compute(
                CodeNormalizer.SplitLines(left.Code), CodeNormalizer.SplitLines(right.Code), options);
            // A kind mismatch outranks the line result, so it is reported even when the code
            // matches, and the lines are still kept.
            if (left.Kind != right.Kind) return new ModuleComparison(left.Name, ModuleStatus.KindMismatch, left, right, lines);
            // Same only if every line is unchanged under the options' normalization; two empty
            // modules are Same.
            bool unchanged = lines.All(line => line.Kind == DiffLineKind.Unchanged);
            return new ModuleComparison(left.Name, unchanged ? ModuleStatus.Same : ModuleStatus.Modified, left, right, lines);
        }

        private static ModuleComparison OneSided(string name, ModuleStatus status, SourceModule left, SourceModule right)
        {
            // A missing left side means the module exists only on the right, so every line is
            // Inserted; otherwise every line is Deleted.
            var kind = left == null ? DiffLineKind.Inserted : DiffLineKind.Deleted;
            List<DiffLine> lines = CodeNormalizer.SplitLines((left ?? right).Code)
                .Select(line => left == null ? new DiffLine(kind, null, line) : new DiffLine(kind, line, null))
                .ToList();
            return new ModuleComparison(name, status, left, right, lines);
        }
    }
}
