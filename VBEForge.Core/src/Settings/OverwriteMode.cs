namespace VBEForge.Core.Settings
{
    /// <summary>
    /// ファイルが既に存在する場合の上書き方針。
    /// </summary>
    public enum OverwriteMode
    {
        /// <summary>1ファイルごとに確認ダイアログを出す。</summary>
        Confirm,

        /// <summary>常に上書きする。</summary>
        AlwaysOverwrite,

        /// <summary>既存ファイルはスキップする。</summary>
        Skip
    }
}
