using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VBEForge.Core.Logging;

namespace VBEForge.Core.Sources
{
    /// <summary>
    /// Reads every supported source file directly inside a directory (non-recursive)
    /// into <see cref="SourceFile"/> values. I/O failures are skipped with a log entry
    /// so one unreadable file does not abort the whole scan.
    /// </summary>
    public sealed class SourceFileScanner
    {
        private readonly ILogger _logger;

        public SourceFileScanner(ILogger logger = null)
        {
            // A null logger becomes a no-op logger, so logging calls never need a null check.
            _logger = logger ?? NullLogger.Instance;
        }

        /// <summary>
        /// Scans <paramref name="directory"/> and returns one <see cref="SourceFile"/>
        /// per readable .bas/.cls/.frm file, ordered by file name
        /// (ordinal, case-insensitive) for a deterministic plan.
        /// </summary>
        public IReadOnlyList<SourceFile> Scan(string directory)
        {
            List<SourceFile> scanned = new List<SourceFile>();
            // Only files directly in this folder are listed. Sorting by name alone keeps the order
            // the same whatever order the file system returns.
            foreach (string filePath in Directory.EnumerateFiles(directory)
                                                 .Where(path => SourceFileParser.GetKind(path) != Vbe.VbeComponentType.Unknown)
                                                 .OrderBy(path => System.IO.Path.GetFileName(path), StringComparer.OrdinalIgnoreCase))
            {
                try
                {
                    // Read with the system default ANSI code page.
                    string content = File.ReadAllText(filePath, System.Text.Encoding.Default);
                    // The .frx is checked for every kind, but Parse uses the result only for .frm.
                    bool companionFileExists = File.Exists(Path.ChangeExtension(filePath, ".frx"));

                    SourceFile parsed = SourceFileParser.Parse(filePath, content, companionFileExists);
                    if (parsed != null)
                    {
                        scanned.Add(parsed);
                    }
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                    _logger.Error("ファイルを読み込めませんでした: " + System.IO.Path.GetFileName(filePath), ex);
                }
            }

            _logger.Info(string.Format("ソース ファイル: {0} 件 ({1})", scanned.Count, directory));
            return scanned;
        }
    }
}
