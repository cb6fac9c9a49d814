/*
 * Abstracts the overwrite choice for each file, given its target path and component name.
 */
using VBEForge.Core.Ui;

namespace VBEForge.Export.Export
{
    // ファイルを上書きするかの確認はI/O処理の中から行うため、未対話な環境でも動くインターフェースで抽象化する。
    public interface IOverwriteDecider
    {
        OverwriteChoice Decide(string filePath, string componentName);
    }
}
