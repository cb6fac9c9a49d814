/*
 * Dispatch interface, identified by its GUID, through which the host raises a command-bar button's
 * Click as DispId 1; handled and cancelDefault are by-reference flags.
 */
using System.Runtime.InteropServices;

namespace VBEForge.Core.Vbe.Interop
{
    /// <summary>
    /// コマンドバーボタンの Click を受けるディスパッチインターフェース。
    /// </summary>
    [ComImport]
    [Guid("0002E131-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDispCommandBarControlEvents
    {
        [DispId(1)]
        void Click(
            [MarshalAs(UnmanagedType.IDispatch)] object commandBarControl,
            ref bool handled,
            ref bool cancelDefault);
    }
}
