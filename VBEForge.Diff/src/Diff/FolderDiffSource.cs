/*
 * Reads a folder's module files through SourceFileScanner and turns each into a SourceModule for
 * the right side of a comparison. DisplayName is the folder path itself.
 */
using System.Collections.Generic;
using System.Linq;
using VBEForge.Core.Logging;
using VBEForge.Core.Sources;
using VBEForge.Core.Vbe;

namespace VBEForge.Diff.Diff
{
    /// <summary>
    /// 指定フォルダ内のモジュール（.bas / .cls / .frm）を比較相手にする。
    /// 読み込みの規則は <see cref="SourceFileScanner"/> に任せる。
    /// </summary>
    public sealed class FolderDiffSource : IDiffSource
    {
        private readonly string _directory;
        private readonly ILogger _logger;

        public FolderDiffSource(string directory, ILogger? logger = null)
        {
            _directory = directory ?? throw new System.ArgumentNullException(nameof(directory));
            _logger = logger ?? NullLogger.Instance;
        }

        public string DisplayName => _directory;

        public IReadOnlyList<SourceModule> LoadModules()
        {
            IReadOnlyList<SourceFile> files = new SourceFileScanner(_logger).Scan(_directory);
            // One module per scanned file, in the scanner's order.
            return files.Select(ToModule).ToList();
        }

        internal static SourceModule ToModule(SourceFile file)
        {
            // ドキュメントモジュールらしいファイルはドキュメントモジュールとして比較する。
            VbeComponentType kind = file.LooksLikeDocumentModule ? VbeComponentType.Document : file.Kind;
            string content = DocumentCodeExtractor.Extract(file.Content);
            return new SourceModule(file.ComponentName, kind, content, file.FileName);
        }
    }
}
