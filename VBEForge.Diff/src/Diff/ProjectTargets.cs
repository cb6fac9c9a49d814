/*
 * ProjectTarget holds one candidate's file path and display text. ProjectTargets filters open
 * projects into a sorted target list and finds a project by path, both comparing paths through
 * SamePath.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VBEForge.Core.Vbe;

namespace VBEForge.Diff.Diff
{
    /// <summary>
    /// 比較先に選べるプロジェクトのひとつぶんです。
    /// </summary>
    public sealed class ProjectTarget
    {
        public ProjectTarget(string filePath)
        {
            FilePath = filePath;
        }

        /// <summary>ファイルの場所です。</summary>
        public string FilePath { get; }

        public string DisplayName
        {
            // Shows the file name, then its folder inside full-width parentheses.
            get { return Path.GetFileName(FilePath) + "（" + Path.GetDirectoryName(FilePath) + "）"; }
        }

        public override string ToString() { return DisplayName; }
    }

    /// <summary>
    /// 比較先に選べるプロジェクトを列挙します。
    /// 保護されたもの、ファイルに保存されていないもの、比較元と同じファイルのものは外し、
    /// ファイル名、続いてパスの順に並べます。
    /// </summary>
    public static class ProjectTargets
    {
        public static IReadOnlyList<ProjectTarget> List(IEnumerable<IVbeProject> projects, string activeFileName)
        {
            // ToList materializes the result, so the targets no longer depend on the project
            // objects the caller disposes afterwards.
            return projects
                .Where(project => !project.IsLocked)
                .Where(project => !string.IsNullOrEmpty(project.FileName))
                .Where(project => !SamePath(project.FileName, activeFileName))
                .Select(project => new ProjectTarget(project.FileName))
                .OrderBy(target => Path.GetFileName(target.FilePath), StringComparer.OrdinalIgnoreCase)
                .ThenBy(target => target.FilePath, StringComparer.OrdinalIgnoreCase)
                .ToList();
        }

        /// <summary>ファイルが同じプロジェクトを見つけます。</summary>
        public static IVbeProject Find(IEnumerable<IVbeProject> projects, string filePath)
        {
            // Returns null when no project has that path.
            return projects.FirstOrDefault(project => SamePath(project.FileName, filePath));
        }

        private static bool SamePath(string a, string b)
        {
            // Paths are compared as plain text ignoring case, so different spellings of one file
            // do not match; a null or empty first path never matches, even against another null.
            return !string.IsNullOrEmpty(a) && string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }
    }
}
