/*
 * Lets export code target any writer that takes one component and a file path.
 */
using VBEForge.Core.Vbe;

namespace VBEForge.Core.Export
{
    /// <summary>
    /// VBE コンポーネントの出力先を抽象化する。
    /// </summary>
    public interface IComponentExporter
    {
        void Export(IVbeComponent component, string filePath);
    }
}
