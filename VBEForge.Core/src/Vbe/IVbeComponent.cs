using System;

namespace VBEForge.Core.Vbe
{
    /// <summary>
    /// VBE コンポーネント（標準モジュール／クラスモジュール／ユーザーフォーム／ドキュメント）を
    /// 抽象化したインターフェース。
    /// </summary>
    public interface IVbeComponent : IDisposable
    {
        /// <summary>
        /// The component is disposable, so dispose it after use to release the COM object behind
        /// it.
        /// </summary>
        string Name { get; }
        VbeComponentType ComponentType { get; }
        int LineCount { get; }

        /// <summary>
        /// コンポーネントを指定パスへファイル出力する。
        /// </summary>
        void Export(string filePath);

        /// <summary>
        /// ソースコード全文を文字列で取得する。
        /// </summary>
        string GetSourceCode();

        /// <summary>
        /// コードをまとめて置き換える。
        /// </summary>
        void ReplaceCode(string code);

        /// <summary>
        /// CodeModule の指定行へカーソルを移す。
        /// </summary>
        void ShowCodeLine(int lineNumber);
    }
}
