/*
 * Declares the dispatch interface and mode enums that the host uses to drive the add-in's
 * lifecycle: connection, disconnection, add-in list updates, startup completion and shutdown
 * start. The host calls members by DispId and passes modes as integers, so these numbers must
 * match what the host sends.
 */
using System;
using System.Runtime.InteropServices;

namespace VBEForge.Core.Vbe.Interop
{
    /// <summary>
    /// アドインの接続モード。
    /// </summary>
    public enum ExtConnectMode
    {
        /// <summary>
        /// Members take the implicit values 0 to 5 in declaration order, so reordering them maps
        /// host values to the wrong names.
        /// </summary>
        AfterStartup,
        Startup,
        External,
        CommandLine,
        Solution,
        UISetup
    }

    /// <summary>
    /// アドインの切断モード。
    /// </summary>
    public enum ExtDisconnectMode
    {
        HostShutdown,
        UserClosed,
        UISetupComplete,
        SolutionClosed
    }

    /// <summary>
    /// IDTExtensibility2 インターフェース。
    /// </summary>
    [ComImport]
    [Guid("B65AD801-ABAF-11D0-BB8B-00A0C90F2744")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDTExtensibility2
    {
        [DispId(1)]
        void OnConnection(
            [MarshalAs(UnmanagedType.IDispatch)] object application,
            ExtConnectMode connectMode,
            [MarshalAs(UnmanagedType.IDispatch)] object addInInst,
            ref Array custom);

        [DispId(2)]
        void OnDisconnection(ExtDisconnectMode removeMode, ref Array custom);

        [DispId(3)]
        void OnAddInsUpdate(ref Array custom);

        [DispId(4)]
        void OnStartupComplete(ref Array custom);

        [DispId(5)]
        void OnBeginShutdown(ref Array custom);
    }
}
