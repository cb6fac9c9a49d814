namespace VBEForge.Core.Settings
{
    /// <summary>
    /// アドイン設定の読み書きポート。
    /// JSON 実装を既定で使うが、テストや差し替え用に interface を切ってある。
    /// </summary>
    public interface ISettingsStore
    {
        /// <summary>
        /// Save reports success with a bool rather than throwing.
        /// </summary>
        VbeForgeSettings Load();
        bool Save(VbeForgeSettings settings);
    }
}
