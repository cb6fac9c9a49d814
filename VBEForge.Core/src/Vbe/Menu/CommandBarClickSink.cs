/*
 * Receives click events from a command bar control through a COM connection point and passes them
 * to a managed callback. The constructor casts the event source to IConnectionPointContainer,
 * finds the connection point for the IDispCommandBarControlEvents interface, and registers this
 * object with Advise, keeping the returned cookie. Click forwards to the callback and sends any
 * exception it throws to the optional error handler. Dispose unregisters the sink and releases
 * both COM references.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using VBEForge.Core.Common;
using VBEForge.Core.Vbe.Interop;

namespace VBEForge.Core.Vbe.Menu;

/// <summary>
/// VBE CommandBar の click 受信 sink（IDispCommandBarControlEvents）。
/// 引数 eventSource は VBE 本体（Host）が提供する CommandBarEvents RCW。
/// 接続は IConnectionPoint.Advise で行い、Dispose で Unadvise と解放を行う。
/// </summary>
[ComVisible(true)]
[ClassInterface(ClassInterfaceType.None)]
public sealed class CommandBarClickSink : IDispCommandBarControlEvents, IDisposable
{
    private readonly Action _onClick;
    private readonly Action<Exception>? _onError;

    private object? _eventSource;
    private IConnectionPoint? _connectionPoint;
    /// <summary>
    /// Registration cookie from Advise; while it is zero, Dispose skips Unadvise.
    /// </summary>
    private int _cookie;

    public CommandBarClickSink(object eventSource, Action onClick, Action<Exception>? onError = null)
    {
        _eventSource = eventSource ?? throw new ArgumentNullException(nameof(eventSource));
        _onClick = onClick ?? throw new ArgumentNullException(nameof(onClick));
        _onError = onError;

        // The cast throws InvalidCastException if the source does not expose connection points.
        IConnectionPointContainer container = (IConnectionPointContainer)eventSource;
        Guid iid = typeof(IDispCommandBarControlEvents).GUID;
        container.FindConnectionPoint(ref iid, out IConnectionPoint? point);
        if (point == null)
        {
            throw new InvalidOperationException(
                $"CommandBarEvents が接続ポイント {iid:B} を公開していません。");
        }
        point.Advise(this, out _cookie);
        // The point is stored only after Advise succeeds, so a failed Advise leaves Dispose
        // nothing to unregister.
        _connectionPoint = point;
    }

    /// <summary>
    /// VBE 側は Click(CommandBarControl, ref bool Handled, ref bool CancelDefault) を
    /// 呼び出してくるため IDispatch の引数順・ref セマンティクスを満たす。
    /// 常に handled・!cancel とする。
    /// </summary>
    void IDispCommandBarControlEvents.Click(object commandBarControl, ref bool handled, ref bool cancelDefault)
    {
        handled = true;
        cancelDefault = false;
        try
        {
            _onClick.Invoke();
        }
        catch (Exception ex)
        {
            // Exceptions from the callback never reach the COM caller; with no error handler they
            // are swallowed.
            _onError?.Invoke(ex);
        }
    }

    public void Dispose()
    {
        if (_connectionPoint != null)
        {
            try
            {
                if (_cookie != 0)
                {
                    _connectionPoint.Unadvise(_cookie);
                }
            }
            catch (COMException)
            {
                // Unadvise が HRESULT で落ちても Release を行いたいので吸収する
            }

            ComSafe.Release(_connectionPoint);
            _connectionPoint = null;
            // Clearing the point and cookie makes a second Dispose skip this block and release
            // only the already-null event source.
            _cookie = 0;
        }
        ComSafe.Release(_eventSource);
        _eventSource = null;
    }
}
