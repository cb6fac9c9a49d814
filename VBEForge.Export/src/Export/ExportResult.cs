/*
 * Collects the per-component results of one export run and derives totals from them. Each count
 * property rescans the item list on every read, so the totals always match what has been added and
 * nothing is cached. Skipped items (overwrite declined) and SkippedEmpty items (empty document
 * module) are counted separately. ProjectExporter sets WasCancelled when the user aborts the run.
 */
using System.Collections.Generic;
using VBEForge.Core.Vbe;

namespace VBEForge.Export.Export
{
    /// <summary>VBEForge.Export の処理結果</summary>
    public sealed class ExportResult
    {
        private readonly List<ExportItemResult> _items = new List<ExportItemResult>();

        public ExportResult(string projectName, string outputDirectory)
        {
            ProjectName = projectName;
            OutputDirectory = outputDirectory;
        }

        public string ProjectName { get; }

        public string OutputDirectory { get; }

        /// <summary>ユーザーの操作で処理が途中で中止された場合は true。</summary>
        public bool WasCancelled { get; set; }

        /// <summary>
        /// Exposes the live list through a read-only interface; new items go in only through Add.
        /// </summary>
        public IReadOnlyList<ExportItemResult> Items => _items;

        public int SucceededCount => Count(ExportItemStatus.Succeeded);

        public int SkippedCount => Count(ExportItemStatus.Skipped);

        public int SkippedEmptyCount => Count(ExportItemStatus.SkippedEmpty);

        public int FailedCount => Count(ExportItemStatus.Failed);

        public void Add(ExportItemResult item)
        {
            _items.Add(item);
        }

        /// <summary>種別ごとのエクスポート件数 (完了通知の内訳表示に使う)</summary>
        public int CountSucceeded(VbeComponentType componentType)
        {
            int count = 0;
            foreach (ExportItemResult item in _items)
            {
                if (item.ComponentType == componentType && item.Status == ExportItemStatus.Succeeded)
                {
                    count++;
                }
            }
            return count;
        }

        private int Count(ExportItemStatus status)
        {
            int count = 0;
            foreach (ExportItemResult item in _items)
            {
                if (item.Status == status)
                {
                    count++;
                }
            }
            return count;
        }
    }
}
