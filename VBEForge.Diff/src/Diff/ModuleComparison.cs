/*
 * SourceModule carries one module's name, kind, code and optional origin label. ModuleComparison
 * pairs up to two of them with their diff lines, counts inserted and deleted lines once at
 * construction, and derives the shown kind and whether the entry counts as a difference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VBEForge.Core.Vbe;

namespace VBEForge.Diff.Diff
{
    /// <summary>
    /// 比較のもとになるモジュールのひとつぶんです。
    /// </summary>
    public sealed class SourceModule
    {
        public SourceModule(string name, VbeComponentType kind, string code, string origin = null)
        {
            Name = name;
            Kind = kind;
            // Null code becomes empty, so Code is never null for line splitting.
            Code = code ?? string.Empty;
            Origin = origin;
        }

        public string Name { get; }
        public VbeComponentType Kind { get; }
        public string Code { get; }
        /// <summary>ファイル名など、どのファイルから読んだかを表す表示用の説明です。</summary>
        public string Origin { get; }
    }

    /// <summary>
    /// 一致したモジュールどうしの比較の結果です。
    /// Status が Excluded の比較は、同じ側に同名のモジュールが重複して比較を行わなかったことを表します。
    /// その場合 Lines は空で、理由を Reason に示します。
    /// </summary>
    public sealed class ModuleComparison
    {
        public ModuleComparison(string name, ModuleStatus status, SourceModule left, SourceModule right,
                                IReadOnlyList<DiffLine> lines, string reason = null)
        {
            Name = name;
            Status = status;
            Left = left;
            Right = right;
            Lines = lines;
            Reason = reason;
            // Lines must not be null, since these LINQ counts throw on a null source; the counts
            // are fixed here and never recomputed.
            InsertedCount = lines.Count(line => line.Kind == DiffLineKind.Inserted);
            DeletedCount = lines.Count(line => line.Kind == DiffLineKind.Deleted);
        }

        public string Name { get; }
        public ModuleStatus Status { get; }
        public SourceModule Left { get; }
        public SourceModule Right { get; }
        public IReadOnlyList<DiffLine> Lines { get; }
        public string Reason { get; }

        public int InsertedCount { get; }
        public int DeletedCount { get; }

        /// <summary>左のモジュールの種類です。左が無いときは右の種類です。</summary>
        public VbeComponentType Kind
        {
            get
            {
                SourceModule module = Left ?? Right;
                // With neither side present the kind is the enum's default value.
                return module == null ? default(VbeComponentType) : module.Kind;
            }
        }

        /// <summary>差分ありとして扱うかどうかです。同一のものと比較しなかったものは含めません。</summary>
        public bool HasDifference
        {
            // Modified, KindMismatch, LeftOnly and RightOnly count as differences; KindMismatch
            // does so even when every line is unchanged.
            get { return Status != ModuleStatus.Same && Status != ModuleStatus.Excluded; }
        }
    }
}
