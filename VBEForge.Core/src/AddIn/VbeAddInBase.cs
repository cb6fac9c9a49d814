/*
 * Connects the host's add-in lifecycle callbacks to one product-specific command. OnConnection
 * builds the logger, settings store and project provider from the host object. It then registers
 * one menu item whose click runs RunCommandSafely, which wraps ExecuteCommand and turns any
 * exception into a log entry plus a dialog. OnBeginShutdown and OnDisconnection both dispose the
 * menu host, and nulling the field afterwards stops the second call from disposing it again.
 * Subclasses supply the captions, tag and command, and read the shared state through the protected
 * properties.
 */
using System;
using System.Runtime.InteropServices;
using VBEForge.Core.Common;
using VBEForge.Core.Logging;
using VBEForge.Core.Settings;
using VBEForge.Core.Ui;
using VBEForge.Core.Vbe;
using VBEForge.Core.Vbe.Interop;
using VBEForge.Core.Vbe.Menu;

namespace VBEForge.Core.AddIn
{
    /// <summary>
    /// VBE Forge アドインの基底クラス。
    /// IDTExtensibility2 の受け口と、メニュー配置／共通の例外ハンドリングを集約する。
    ///
    /// 製品ごとのアドインは次を用意するだけでよい。
    ///   1. GUID・PROGID・ClassInterface を付けた COM エントリクラスの定義
    ///   2. <see cref="ProductName"/> / <see cref="MenuCaption"/> / <see cref="MenuTag"/> の指定
    ///   3. <see cref="ExecuteCommand"/> の実装
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public abstract class VbeAddInBase : IDTExtensibility2
    {
        /// <summary>
        /// Host object passed to OnConnection; null before connection and after OnDisconnection.
        /// </summary>
        private object _vbe;
        private VbeMenuHost _menuHost;

        protected VbeAddInBase()
        {
        }

        /// <summary>
        /// エラーダイアログ上に表示する製品名（タイトルバー）。
        /// </summary>
        protected abstract string ProductName { get; }

        /// <summary>
        /// メニューに表示するキャプション。
        /// </summary>
        protected abstract string MenuCaption { get; }

        /// <summary>
        /// メニュー項目を一意に識別するタグ名。
        /// アドインが複数入っていても衝突しないように、必ず製品ごとに固有の文字列にすること。
        /// </summary>
        protected abstract string MenuTag { get; }

        /// <summary>
        /// メニュー／ボタンから呼ばれる処理本体。
        /// 失敗時は <see cref="VbeForgeException"/> または一般 Exception を送出する。
        /// 共通ハンドラが自動でログ＋ダイアログを出すので、ここでは通常呼び出しだけで良い。
        /// </summary>
        protected abstract void ExecuteCommand();

        /// <summary>
        /// ツールチップ（LongCaption）。
        /// 既定は <see cref="MenuCaption"/> と同じ。
        /// </summary>
        protected virtual string MenuTooltip => MenuCaption;

        protected object Vbe => _vbe;

        /// <summary>
        /// Null until OnConnection creates it and again after OnDisconnection, so commands depend
        /// on a completed connection.
        /// </summary>
        protected IVbeProjectProvider ProjectProvider { get; private set; }

        /// <summary>
        /// Starts as NullLogger, so logging calls made before OnConnection, or in its catch block
        /// after a failed FileLogger construction, do not throw.
        /// </summary>
        protected ILogger Logger { get; private set; } = NullLogger.Instance;

        protected ISettingsStore SettingsStore { get; private set; } = new JsonSettingsStore(null);

        public void OnConnection(object application, ExtConnectMode connectMode, object addInInst, ref Array custom)
        {
            try
            {
                _vbe = application;
                // Created first so that a failure in any later step is written to the file log.
                Logger = new FileLogger(ProductName);
                SettingsStore = new JsonSettingsStore(Logger);
                ProjectProvider = new VbeProjectProvider(application);

                Logger.Info(string.Format("アドインを接続しました。(ConnectMode={0})", connectMode));

                // The click callback is RunCommandSafely rather than ExecuteCommand, so exceptions
                // thrown by a command are handled there instead of reaching the host.
                _menuHost = new VbeMenuHost(application, MenuTag, Logger);
                _menuHost.AddMenuItem(MenuCaption, MenuTooltip, RunCommandSafely);
            }
            catch (Exception ex)
            {
                // Failures are not rethrown: the add-in stays loaded, possibly without its menu,
                // and the user is told to restart.
                Logger.Error("アドインの接続処理に失敗しました。", ex);
                UserDialogs.ShowError(
                    ProductName,
                    "アドインの初期化に失敗しました。\r\n\r\nExcelを再起動してから、もう一度お試しください。");
            }
        }

        public void OnDisconnection(ExtDisconnectMode removeMode, ref Array custom)
        {
            try
            {
                Logger.Info(string.Format("アドインを切断します。(DisconnectMode={0})", removeMode));
                // Already null if OnBeginShutdown disposed it or if OnConnection failed before
                // creating it.
                _menuHost?.Dispose();
                _menuHost = null;

                ProjectProvider = null;
                _vbe = null;

                Logger.Info("アドインを切断しました。");
            }
            catch (Exception ex)
            {
                Logger?.Error("アドインの切断処理に失敗しました。", ex);
            }
        }

        public void OnAddInsUpdate(ref Array custom)
        {
        }

        public void OnStartupComplete(ref Array custom)
        {
        }

        public void OnBeginShutdown(ref Array custom)
        {
            try
            {
                // The menu is also removed when shutdown begins; setting the field to null makes
                // the later OnDisconnection skip a second Dispose.
                _menuHost?.Dispose();
                _menuHost = null;
            }
            catch (Exception ex)
            {
                Logger?.Error("終了処理でメニューを撤去できませんでした。", ex);
            }
        }

        /// <summary>
        /// メニュークリックから呼ばれる共通ハンドラ。例外を必ずここで拾ってログに残す。
        /// </summary>
        private void RunCommandSafely()
        {
            try
            {
                // VbeForgeException is caught first and its message is shown to the user as a
                // warning. COMException and all other exceptions get fixed text plus the log
                // folder, and their messages go only to the log. Exception must stay the last
                // catch.
                ExecuteCommand();
            }
            catch (VbeForgeException ex)
            {
                Logger.Error("処理を中断しました。", ex);
                UserDialogs.ShowWarning(ProductName, ex.Message);
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                Logger.Error("COM例外が発生しました。", ex);
                UserDialogs.ShowError(
                    ProductName,
                    "Excel／VBEとの通信中にエラーが発生しました。\r\n\r\n"
                    + "対象のブックが開いているか確認し、もう一度お試しください。\r\n\r\n"
                    + "詳細はログを確認してください。\r\n"
                    + LogLocationHint());
            }
            catch (Exception ex)
            {
                Logger.Error("予期しない例外が発生しました。", ex);
                UserDialogs.ShowError(
                    ProductName,
                    "予期しないエラーが発生しました。\r\n\r\n"
                    + "詳細はログを確認してください。\r\n"
                    + LogLocationHint());
            }
        }

        /// <summary>
        /// Returns the folder that FileLogger uses by default, which is appended to error dialogs
        /// so the user can find the details.
        /// </summary>
        protected static string LogLocationHint()
        {
            return AppPaths.LogDirectory;
        }
    }
}
