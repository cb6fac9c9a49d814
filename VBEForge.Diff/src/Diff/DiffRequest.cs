/*
 * Describes what the current project is compared against: a folder path or another project's file
 * path, together with the comparison options. Instances come only from the two factory methods,
 * and each rejects a null path.
 */
using System;

namespace VBEForge.Diff.Diff
{
    /// <summary>
    /// 比較する条件。
    /// </summary>
    public sealed class DiffRequest
    {
        private DiffRequest(DiffTargetKind targetKind, string targetPath, DiffOptions options)
        {
            TargetKind = targetKind;
            TargetPath = targetPath;
            Options = options;
        }

        /// <summary>
        /// DiffRunner.Run uses the folder loader for Folder and the project loader for any other
        /// kind.
        /// </summary>
        public DiffTargetKind TargetKind { get; }

        /// <summary>比較相手のフォルダまたはプロジェクトファイルのパス。</summary>
        public string TargetPath { get; }

        public DiffOptions Options { get; }

        public static DiffRequest ForFolder(string directory, DiffOptions options)
        {
            return new DiffRequest(DiffTargetKind.Folder, directory ?? throw new ArgumentNullException(nameof(directory)), options);
        }

        public static DiffRequest ForProject(string filePath, DiffOptions options)
        {
            return new DiffRequest(DiffTargetKind.Project, filePath ?? throw new ArgumentNullException(nameof(filePath)), options);
        }
    }
}
