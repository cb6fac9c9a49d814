/*
 * Answers every overwrite question with the choice given at construction, ignoring the path and
 * name. With Cancel, ProjectExporter stops at the first existing file.
 */
using VBEForge.Core.Ui;

namespace VBEForge.Export.Export
{
    /// <summary>
    /// 上書き選択を固定で返す判定。
    /// ダイアログを介さずに ProjectExporter を動かす場合に使う。
    /// </summary>
    public sealed class FixedOverwriteDecider : IOverwriteDecider
    {
        private readonly OverwriteChoice _choice;

        public FixedOverwriteDecider(OverwriteChoice choice)
        {
            _choice = choice;
        }

        public OverwriteChoice Decide(string filePath, string componentName)
        {
            return _choice;
        }
    }
}
