/*
 * One side of a comparison: a heading name and the modules to match.
 */
using System.Collections.Generic;

namespace VBEForge.Diff.Diff
{
    /// <summary>
    /// 比較のもとになるプロジェクトのソースです。
    /// </summary>
    public interface IDiffSource
    {
        /// <summary>一覧の見出しに出す名前です。</summary>
        string DisplayName { get; }
        IReadOnlyList<SourceModule> LoadModules();
    }
}
