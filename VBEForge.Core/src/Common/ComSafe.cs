/*
 * Releases one runtime-callable-wrapper reference per call and ignores null and non-COM inputs.
 * ArgumentException and InvalidComObjectException raised during the release are swallowed.
 * ReleaseAll and the ComScope struct both go through Release.
 */
using System;
using System.Runtime.InteropServices;

namespace VBEForge.Core.Common
{
    /// <summary>
    /// COMオブジェクトを安全に解放するための静的ヘルパー。
    /// </summary>
    public static class ComSafe
    {
        /// <summary>
        /// COMオブジェクトの参照カウントを 1 つ解放する。
        /// null / 非COMオブジェクト / 既に解放済みの場合は何もしない。
        /// </summary>
        public static void Release(object comObject)
        {
            if (comObject == null) return;

            try
            {
                if (Marshal.IsComObject(comObject))
                {
                    Marshal.ReleaseComObject(comObject);
                }
            }
            catch (ArgumentException)
            {
            }
            catch (InvalidComObjectException)
            {
            }
        }

        /// <summary>
        /// 複数のCOMオブジェクトをまとめて解放する。
        /// </summary>
        public static void ReleaseAll(params object[] comObjects)
        {
            if (comObjects == null) return;
            // Walks backwards, so ReleaseAll(a, b, c) releases c, then b, then a; list objects in
            // the order they were obtained. Null entries are skipped by Release.
            for (int i = comObjects.Length - 1; i >= 0; i--)
            {
                Release(comObjects[i]);
            }
        }

        /// <summary>
        /// using ブロック内で自動解放する COM オブジェクトスコープ。
        /// </summary>
        public static ComScope Scope(object comObject) => new ComScope(comObject);

        /// <summary>
        /// using ブロックで自動解放するための構造体。
        /// </summary>
        public readonly struct ComScope : IDisposable
        {
            private readonly object _comObject;

            internal ComScope(object comObject)
            {
                _comObject = comObject;
            }

            /// <summary>
            /// Each Dispose call releases one reference; a default ComScope holds null and does
            /// nothing.
            /// </summary>
            public void Dispose()
            {
                Release(_comObject);
            }
        }
    }
}
