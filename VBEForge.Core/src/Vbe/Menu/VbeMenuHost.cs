/*
 * Adds buttons to the VBE add-ins menu through late-bound COM calls, connects each button to a
 * click action, and removes them all on dispose. On its first call, AddMenuItem deletes leftover
 * controls that carry the tag. It then gets the add-ins popup from ResolveAddInsMenu, which finds
 * the menu bar with ResolveMenuBar and scans its popups with FindPopup, creating a fallback popup
 * if nothing matches. The new temporary button and the sink that wraps its CommandBarEvents are
 * kept in two lists, which Dispose empties before it deletes the fallback popup by its tag. COM
 * references are released in finally blocks, and ownership passes on by nulling a local or by
 * setting an accepted flag.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using VBEForge.Core.Common;
using VBEForge.Core.Logging;

namespace VBEForge.Core.Vbe.Menu
{
    /// <summary>
    /// VBE の「アドイン」メニュー（CommandBar）に項目を追加・削除します。
    /// 追加した項目とイベントシンクはこのクラスが所有し、破棄時にすべて後始末します。
    /// </summary>
    public sealed class VbeMenuHost : IDisposable
    {
        // 「アドイン」メニューが見つからないときに作成する独自メニューの表示名。
        private const string FallbackMenuCaption = "VBE Forge";

        // VBE のアドイン用の標準メニュー ID（固定値）。
        private const int AddInsMenuId = 30038;

        // CommandBar.Type / CommandBarControl.Type の値。MenuBar はメニュー バー（最上位の帯）、Button はボタン、Popup はポップアップ。
        private const int BarTypeMenuBar = 1;
        private const int ControlTypeButton = 1;
        /// <summary>
        /// Popup is used both to filter the controls FindPopup scans and to create the fallback
        /// menu.
        /// </summary>
        private const int ControlTypePopup = 10;

        // 「アドイン」メニューの名前変化に備えた候補（VBE は表示言語で切り替わる）。
        private static readonly string[] AddInsCaptions =
        {
            "アドイン", "Add-Ins", "AddIns", "Add-ins", "加载项", "增益集"
        };

        /// <summary>
        /// Late-bound, so every member access is resolved at run time, and a missing member
        /// surfaces as a binder exception rather than a compile error.
        /// </summary>
        private readonly dynamic _vbe;
        private readonly string _tag;
        private readonly ILogger _logger;
        private bool _disposed;

        // 独自メニューのタグ。作成・検索・削除のすべてがこの値を使います。
        private string FallbackMenuTag => _tag + ".Menu";

        /// <summary>
        /// Holds the buttons this host added, and each is deleted and released by Dispose. An empty
        /// list also marks the first AddMenuItem call.
        /// </summary>
        private readonly List<object> _controls = new List<object>();
        /// <summary>
        /// One sink per added button, disposed before the buttons are deleted.
        /// </summary>
        private readonly List<CommandBarClickSink> _sinks = new List<CommandBarClickSink>();

        /// <param name="vbe">VBE の Application オブジェクト。</param>
        /// <param name="tag">メニューを識別するタグ（重複登録の検出と掃除に使います）。</param>
        /// <param name="logger">ログ出力先。</param>
        public VbeMenuHost(object vbe, string tag, ILogger logger)
        {
            _vbe = vbe ?? throw new ArgumentNullException(nameof(vbe));
            // The tag must be non-blank because stale cleanup and the fallback popup lookup both
            // search by it.
            if (string.IsNullOrWhiteSpace(tag))
            {
                throw new ArgumentException("タグが空です。", nameof(tag));
            }

            _tag = tag;
            // A null logger is replaced by a no-op logger, so later logging calls need no null
            // checks.
            _logger = logger ?? NullLogger.Instance;
        }

        /// <summary>
        /// メニュー項目を追加し、クリック時のハンドラを登録します。
        /// </summary>
        /// <param name="caption">表示名。</param>
        /// <param name="tooltip">ツールチップ（省略可）。</param>
        /// <param name="onClick">クリック時に実行する処理。</param>
        public void AddMenuItem(string caption, string tooltip, Action onClick)
        {
            if (onClick == null)
            {
                throw new ArgumentNullException(nameof(onClick));
            }

            // Only the first call cleans up, so a control left with this tag by an earlier load is
            // deleted and the items this host added itself stay.
            if (_controls.Count == 0)
            {
                RemoveStaleControls(_tag);
            }

            // Every COM reference starts as null, so the finally block can release whatever was
            // obtained before a failure.
            dynamic commandBars = null;
            dynamic menuBar = null;
            dynamic controls = null;
            dynamic control = null;
            dynamic events = null;
            dynamic commandBarEvents = null;

            try
            {
                commandBars = _vbe.CommandBars;
                menuBar = ResolveAddInsMenu(commandBars);
                controls = menuBar.Controls;

                // Type=1（msoControlButton）。Before は Missing、Temporary は True。
                control = controls.Add(ControlTypeButton, Type.Missing, Type.Missing, Type.Missing, true);
                control.Caption = caption;
                control.Tag = _tag;

                if (!string.IsNullOrEmpty(tooltip))
                {
                    control.TooltipText = tooltip;
                }

                // The button is listed before events are wired, so if the sink setup throws,
                // Dispose still deletes the button.
                _controls.Add(control);
                // The extra reference keeps the button usable after control is nulled to stop the
                // finally block from releasing it.
                dynamic addedControl = control;
                control = null; // 所有権はリストへ移しました。

                events = _vbe.Events;
                // Indexing CommandBarEvents by the control yields an event source tied to that one
                // button.
                commandBarEvents = events.CommandBarEvents[addedControl];
                Action<Exception> logHandlerError = ex =>
                    _logger.Error("メニュー処理中に予期しない例外が発生しました。", ex);

                // logHandlerError is given to the sink as its error callback, so a failing click
                // action is logged through this host's logger.
                var sink = new CommandBarClickSink(commandBarEvents, onClick, logHandlerError);
                commandBarEvents = null; // 所有権はシンクへ移しました。
                _sinks.Add(sink);

                _logger.Info("メニュー項目を追加しました: " + caption);
            }
            catch (COMException ex)
            {
                _logger.Error("メニュー項目の追加に失敗しました。", ex);
                // Only COMException is wrapped; other exceptions, such as binder errors, propagate
                // unchanged.
                throw new VbeForgeException(
                    "VBEのアドインメニューへ項目を追加できませんでした。\r\n\r\nExcelを再起動してから、もう一度お試しください。",
                    ex);
            }
            finally
            {
                // Locals nulled after a handover are skipped here, so the list and the sink keep
                // the only live references.
                ComSafe.ReleaseAll(commandBarEvents, events, control, controls, menuBar, commandBars);
            }
        }

        /// <summary>
        /// 追加した項目とイベントシンクをすべて削除します。
        /// 二重に呼んでも安全です。
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            // The flag is set before any cleanup, so a second call returns at once even if the
            // first one threw partway through.
            _disposed = true;

            // Sinks are disposed first, while the controls they were created for still exist.
            foreach (var sink in _sinks)
            {
                sink.Dispose();
            }

            _sinks.Clear();

            foreach (var control in _controls)
            {
                // A delete can fail, for example when the control is already gone. That failure is
                // logged at debug level, and the reference is still released.
                try
                {
                    ((dynamic)control).Delete();
                }
                catch (COMException ex)
                {
                    _logger.Debug("メニュー項目の削除をスキップしました: " + ex.Message);
                }
                finally
                {
                    ComSafe.Release(control);
                }
            }

            _controls.Clear();
            // 「アドイン」メニューが無いときに作成した独自メニューも削除する。
            RemoveStaleControls(FallbackMenuTag);
            _logger.Info("メニュー項目を削除しました。");
        }

        /// <summary>
        /// 残存する指定タグの項目があれば削除します（アドイン再ロード時の重複対策）。
        /// </summary>
        private void RemoveStaleControls(string tag)
        {
            dynamic commandBars = null;
            dynamic stale = null;

            try
            {
                commandBars = _vbe.CommandBars;

                // FindControls(Type:=Missing, Id:=Missing, Tag:=tag, Visible:=Missing)
                stale = commandBars.FindControls(Type.Missing, Type.Missing, tag, Type.Missing);

                // FindControls returns nothing when no control has the tag, so there is nothing to
                // delete.
                if (stale == null)
                {
                    return;
                }

                int count = (int)stale.Count;

                // Walking from Count down to 1 keeps the lower indices valid if the collection
                // shrinks as items are deleted. With 3 matches, items 3, 2 and then 1 are deleted.
                for (int i = count; i >= 1; i--)
                {
                    dynamic control = null;

                    try
                    {
                        control = stale.Item(i);
                        control.Delete();
                        _logger.Debug("既存のメニュー項目を削除しました（二重ロード対策）。");
                    }
                    catch (COMException)
                    {
                        // 個別の削除失敗は致命的ではないため飲み込む。
                    }
                    finally
                    {
                        ComSafe.Release(control);
                    }
                }
            }
            catch (COMException)
            {
                // CommandBars が取得できない等の場合は掃除を省略する。
            }
            catch (MissingMemberException)
            {
                // 環境差で FindControls が無くても動作を継続する。
            }
            finally
            {
                ComSafe.ReleaseAll(stale, commandBars);
            }
        }

        /// <summary>
        /// 「アドイン」メニューのポップアップを返します。見つからなければ専用メニューを作成します。
        /// </summary>
        private dynamic ResolveAddInsMenu(dynamic commandBars)
        {
            dynamic menuBar = null;
            dynamic controls = null;

            try
            {
                menuBar = ResolveMenuBar(commandBars);
                controls = menuBar.Controls;

                // The count is read once and shared by all three scans.
                int count = (int)controls.Count;

                // 種別・ID・表示名、作成済みの独自メニューのタグの順に突き合わせる。
                dynamic found = FindPopup((object)controls, count, c => (int)c.Id == AddInsMenuId) ??
                                FindPopup((object)controls, count, c => IsAddInsCaption((string)c.Caption)) ??
                                FindPopup((object)controls, count, c => (string)c.Tag == FallbackMenuTag);

                // The third check lets a later AddMenuItem call reuse a fallback popup made
                // earlier instead of creating a second one.
                if (found != null)
                {
                    return found;
                }

                _logger.Warn("「アドイン」メニューが見つからないため、独自メニューを作成します。");

                // Before:=Missing、Temporary:=True。
                dynamic popup = controls.Add(ControlTypePopup, Type.Missing, Type.Missing, Type.Missing, true);
                // The tag set here is what Dispose passes to RemoveStaleControls to delete this
                // popup.
                popup.Caption = FallbackMenuCaption;
                popup.Tag = FallbackMenuTag;

                return popup;
            }
            finally
            {
                // The found or created popup is not released here; the caller owns it and releases
                // it as menuBar.
                ComSafe.ReleaseAll(controls, menuBar);
            }
        }

        /// <summary>
        /// 種別がメニュー バーのコマンドバーを返します。
        /// 取得できないバーはスキップし、見つからなければ名前で検索します。
        /// </summary>
        private dynamic ResolveMenuBar(dynamic commandBars)
        {
            int count = (int)commandBars.Count;

            // CommandBars is 1-based, so the loop runs from 1 through Count.
            for (int i = 1; i <= count; i++)
            {
                dynamic bar = null;
                bool accepted = false;

                try
                {
                    bar = commandBars.Item(i);

                    if ((int)bar.Type == BarTypeMenuBar)
                    {
                        // The finally block runs even on return, and accepted keeps it from
                        // releasing the bar being handed back.
                        accepted = true;
                        return bar;
                    }
                }
                catch (COMException)
                {
                    // 取得できないバーはスキップ。
                }
                finally
                {
                    if (!accepted)
                    {
                        ComSafe.Release(bar);
                    }
                }
            }

            _logger.Warn("メニュー バーを種別で特定できないため、名前で検索します。");
            // If no bar has the menu-bar type, the lookup falls back to the bar's name. Any
            // failure here propagates to AddMenuItem.
            return commandBars["Menu Bar"];
        }

        /// <summary>
        /// コントロールを走査してポップアップを探します。
        /// 所有権は見つかったものだけ呼び出し側へ渡し、それ以外は解放します。
        /// </summary>
        private static dynamic FindPopup(dynamic controls, int count, Func<dynamic, bool> predicate)
        {
            // Each scan re-reads the controls by index, and it releases every control it does not
            // return.
            for (int i = 1; i <= count; i++)
            {
                dynamic control = null;
                bool accepted = false;

                try
                {
                    control = controls.Item(i);

                    // ポップアップ以外はスキップする。
                    if ((int)control.Type != ControlTypePopup)
                    {
                        // Continue still runs the finally block, so skipped non-popup controls are
                        // released.
                        continue;
                    }

                    if (predicate(control))
                    {
                        accepted = true;
                        return control;
                    }
                }
                catch (COMException)
                {
                    // アクセスできないコントロールはスキップ。
                }
                finally
                {
                    if (!accepted)
                    {
                        ComSafe.Release(control);
                    }
                }
            }

            // Returning null lets the caller's ?? chain move on to the next matching rule.
            return null;
        }

        /// <summary>「アドイン」メニューのキャプションかどうかを判定します。</summary>
        private static bool IsAddInsCaption(string caption)
        {
            if (string.IsNullOrEmpty(caption))
            {
                return false;
            }

            // アクセラレータ文字（&）と、括弧以降のショートカット表記を除いて比較する。
            string normalized = caption.Replace("&", string.Empty);
            // Only a parenthesis after the first character cuts the text. For example, "アドイン(&A)"
            // becomes "アドイン(A)" and then "アドイン", and "&Add-Ins" becomes "Add-Ins".
            int paren = normalized.IndexOf('(');

            if (paren > 0)
            {
                normalized = normalized.Substring(0, paren);
            }

            normalized = normalized.Trim();

            foreach (string candidate in AddInsCaptions)
            {
                // The case-insensitive comparison means "Add-ins" would match even without its own
                // entry in the candidate list.
                if (string.Equals(normalized, candidate, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
