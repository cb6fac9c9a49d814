/*
 * Writes one VBE component to a file, normally through the component's own Export. When that call
 * raises a COMException and the component is a document module, the failure is logged and the
 * module's current source is written to the same path instead, behind a comment banner. For every
 * other type the exception reaches the caller, where ProjectExporter records it as a failed item.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using VBEForge.Core.Export;
using VBEForge.Core.Logging;
using VBEForge.Core.Vbe;

namespace VBEForge.Export.Export
{
    /// <summary>
    /// コンポーネントを .bas / .cls / .frm へ書き出す実体
    /// 標準モジュール・クラスモジュール・UserForm は VBE の Export で出力する。
    /// ドキュメントモジュールは Export が失敗することがあるため、
    /// 失敗時のみ現在のソースコードを直接書き出す。その場合も拡張子は .cls とする。
    /// </summary>
    public sealed class ComponentExporter : IComponentExporter
    {
        private readonly ILogger _logger;

        /// <summary>
        /// A null logger falls back to NullLogger.Instance, so the logging calls below never need a
        /// null check.
        /// </summary>
        public ComponentExporter(ILogger logger = null)
        {
            _logger = logger ?? NullLogger.Instance;
        }

        public void Export(IVbeComponent component, string filePath)
        {
            if (component == null)
            {
                throw new ArgumentNullException(nameof(component));
            }
            if (string.IsNullOrWhiteSpace(filePath))
            {
                throw new ArgumentException("出力先ファイルパスが指定されていません。", nameof(filePath));
            }

            try
            {
                component.Export(filePath);
            }
            catch (COMException ex) when (component.ComponentType == VbeComponentType.Document)
            {
                // The when filter lets COMExceptions from other component types propagate
                // unchanged. An IOException raised by the fallback write below also propagates to
                // the caller.
                _logger.Warn(component.Name + ": VBEのExportに失敗したため、ソースコードを直接出力します。");
                _logger.Debug(ex.ToString());
                ExportSourceCode(component, filePath);
            }
        }

        private void ExportSourceCode(IVbeComponent component, string filePath)
        {
            var builder = new StringBuilder();
            // Every banner line starts with an apostrophe, so the banner stays a VBA comment above
            // the module's source.
            builder.AppendLine("' ============================================================");
            builder.AppendLine("'  VBE Forge Export");
            builder.AppendLine("'  Document module: " + component.Name);
            builder.AppendLine("'  これはドキュメントモジュール (ThisWorkbook / Sheet など) の");
            builder.AppendLine("'  ソースコードです。VBEのExport形式ではありません。");
            builder.AppendLine("'  インポートしても元のドキュメントオブジェクトは復元されません。");
            builder.AppendLine("' ============================================================");
            builder.AppendLine();
            builder.Append(component.GetSourceCode());

            // File.WriteAllText replaces any file already at filePath; the text is encoded with
            // Encoding.Default rather than an explicit encoding.
            File.WriteAllText(filePath, builder.ToString(), Encoding.Default);
        }
    }
}
