/*
 * Wraps one late-bound VBE component COM object, caching its name, type and line count at
 * construction and offering export, read, replace and cursor placement on its code module. Each
 * operation fetches the CodeModule (and, for navigation, its CodePane) fresh and releases those
 * child objects through ComSafe.Release in a finally block, while the component itself is held
 * until Dispose. Export, GetSourceCode, ReplaceCode, ShowCodeLine and Rename throw
 * ObjectDisposedException once Dispose has cleared the field. ComponentType never changes after
 * construction.
 */
using System;
using VBEForge.Core.Common;

namespace VBEForge.Core.Vbe
{
    /// <summary>
    /// IVbeComponent の内部実装。
    ///
    /// componentTypeId の値:
    ///   1=標準モジュール / 2=クラスモジュール / 3=フォーム / 100=ドキュメント（ThisDocument 等）
    /// </summary>
    internal sealed class VbeComponent : IVbeComponent
    {
        /// <summary>
        /// Doubles as the disposed flag: null after Dispose, which the ?? checks in each operation
        /// rely on.
        /// </summary>
        private dynamic _component;

        internal VbeComponent(dynamic component)
        {
            _component = component;
            Name = ReadName(component);
            // Name and LineCount are read here and refreshed by Rename and ReplaceCode.
            ComponentType = ReadComponentType(component);
            // Gets 0 when the component has no code module or the COM read fails.
            LineCount = ReadLineCount(component);
        }

        // ================================================================
        // プロパティ
        // ================================================================

        public string Name { get; private set; }
        public VbeComponentType ComponentType { get; }
        public int LineCount { get; private set; }

        // ================================================================
        // 操作
        // ================================================================

        public void Export(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath))
                throw new ArgumentException("出力先ファイルパスが指定されていません。", nameof(filePath));

            var com = _component ?? throw new ObjectDisposedException(nameof(VbeComponent));
            com.Export(filePath);
        }

        public string GetSourceCode()
        {
            var com = _component ?? throw new ObjectDisposedException(nameof(VbeComponent));
            dynamic module = null;
            try
            {
                module = com.CodeModule;
                // A component without a code module yields an empty string rather than throwing.
                if (module == null) return string.Empty;

                int count = (int)module.CountOfLines;
                // When the module has zero lines, Lines is not called and an empty string is
                // returned.
                return count > 0 ? (string)module.Lines(1, count) : string.Empty;
            }
            finally
            {
                ComSafe.Release(module);
            }
        }

        public void ReplaceCode(string code)
        {
            var com = _component ?? throw new ObjectDisposedException(nameof(VbeComponent));
            dynamic module = null;
            try
            {
                module = com.CodeModule;

                // 既存コードを削除してから新規追加
                int count = (int)module.CountOfLines;
                if (count > 0)
                    module.DeleteLines(1, count);

                // Null or empty code leaves the module empty, so LineCount becomes 0 below.
                if (!string.IsNullOrEmpty(code))
                    module.AddFromString(code);

                // Re-read from the module instead of counting lines in code, so the cached value
                // matches what the module actually holds.
                LineCount = (int)module.CountOfLines;
            }
            finally
            {
                ComSafe.Release(module);
            }
        }

        /// <summary>コードペインを表示し、指定行（範囲内に丸める）にカーソルを置く</summary>
        public void ShowCodeLine(int lineNumber)
        {
            var com = _component ?? throw new ObjectDisposedException(nameof(VbeComponent));
            dynamic module = null;
            dynamic pane = null;
            try
            {
                module = com.CodeModule;
                int count = (int)module.CountOfLines;
                // Clamps into 1..count with a floor of 1 for empty modules: count 10 and
                // lineNumber 25 gives 10, lineNumber 0 gives 1, count 0 gives 1.
                int ln = Math.Max(1, Math.Min(lineNumber, Math.Max(count, 1)));

                pane = module.CodePane;
                pane.Show();
                pane.SetSelection(ln, 1, ln, 1);
            }
            finally
            {
                // Released in reverse order of acquisition, pane before module.
                ComSafe.Release(pane);
                ComSafe.Release(module);
            }
        }

        // ================================================================
        // 内部ヘルパー
        // ================================================================

        /// <summary>COM コンポーネントオブジェクトを返す（内部利用のみ）</summary>
        internal dynamic ComObject => _component;

        /// <summary>コンポーネント名を変更する</summary>
        internal void Rename(string newName)
        {
            var com = _component ?? throw new ObjectDisposedException(nameof(VbeComponent));
            // The COM rename runs first, so if it throws, the cached Name keeps its old value.
            com.Name = newName;
            Name = newName;
        }

        public void Dispose()
        {
            ComSafe.Release(_component);
            _component = null;
        }

        // ================================================================
        // 静的ヘルパー（コンストラクターから呼ぶ）
        // ================================================================

        private static string ReadName(dynamic component)
        {
            try
            {
                return (string)component.Name;
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                // Only COMException is caught; other failures still propagate out of the
                // constructor.
                return "(unknown)";
            }
        }

        private static VbeComponentType ReadComponentType(dynamic component)
        {
            try
            {
                int typeId = (int)component.Type;
                // Any type id that is not a member of VbeComponentType becomes Unknown instead of
                // an undefined enum value.
                return Enum.IsDefined(typeof(VbeComponentType), typeId)
                    ? (VbeComponentType)typeId
                    : VbeComponentType.Unknown;
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                return VbeComponentType.Unknown;
            }
        }

        private static int ReadLineCount(dynamic component)
        {
            dynamic module = null;
            try
            {
                module = component.CodeModule;
                return module != null ? (int)module.CountOfLines : 0;
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                return 0;
            }
            finally
            {
                // Runs on every path, including the early return and the caught exception, so the
                // module reference is always released.
                ComSafe.Release(module);
            }
        }
    }
}
