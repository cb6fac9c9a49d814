/*
 * Treats a component as empty when it reports no lines or its source is only whitespace. The line
 * count is checked first, so GetSourceCode is not called for a zero-line module.
 */
using VBEForge.Core.Vbe;

namespace VBEForge.Export.Export
{
    /// <summary>
    /// コンポーネントのソースコードが空かどうかを判定する。
    /// 行数が 0 以下、またはソースコードが空白のみの場合に空とみなす。
    /// </summary>
    public static class EmptyCodeDetector
    {
        public static bool IsEmpty(IVbeComponent component)
        {
            if (component.LineCount <= 0)
            {
                return true;
            }
            return string.IsNullOrWhiteSpace(component.GetSourceCode());
        }
    }
}
