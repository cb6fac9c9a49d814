namespace VBEForge.Core.Vbe
{
    /// <summary>
    /// VBE コンポーネントの種類。
    /// </summary>
    public enum VbeComponentType
    {
        /// <summary>
        /// Document is 100 and ActiveXDesigner is 11, which is out of step with the other numbers.
        /// Keep these numbers; they are not in sequence.
        /// </summary>
        Unknown = 0,
        /// <summary>標準モジュール</summary>
        StandardModule = 1,
        /// <summary>クラスモジュール</summary>
        ClassModule = 2,
        /// <summary>ユーザーフォーム</summary>
        UserForm = 3,
        /// <summary>Sheet／ThisWorkbook／AccessForm などドキュメント系モジュール。</summary>
        Document = 100,
        /// <summary>ActiveXDesigner。</summary>
        ActiveXDesigner = 11
    }
}
