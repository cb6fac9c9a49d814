/*
 * Immutable record of what happened to one component: its name and type, its status and its target
 * path. In the shown code an exception is supplied only when the status is Failed. FilePath is
 * filled in even for skipped items.
 */
using System;
using VBEForge.Core.Vbe;

namespace VBEForge.Export.Export
{
    /// <summary>コンポーネント1件のエクスポート結果</summary>
    public sealed class ExportItemResult
    {
        public ExportItemResult(
            string componentName,
            VbeComponentType componentType,
            ExportItemStatus status,
            string filePath,
            Exception error = null)
        {
            ComponentName = componentName;
            ComponentType = componentType;
            Status = status;
            FilePath = filePath;
            Error = error;
        }

        public string ComponentName { get; }

        public VbeComponentType ComponentType { get; }

        public ExportItemStatus Status { get; }

        public string FilePath { get; }

        public Exception Error { get; }
    }
}
