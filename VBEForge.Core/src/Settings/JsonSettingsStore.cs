/*
 * Loads and saves the whole settings tree as one JSON file with DataContractJsonSerializer, by
 * default at the path from AppPaths. Load returns a fresh VbeForgeSettings when the file is
 * missing or empty, or when reading raises a caught I/O, permission or serialization exception.
 * Save reports these caught exceptions as a false result instead of throwing them.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using VBEForge.Core.Logging;

namespace VBEForge.Core.Settings
{
    // 成功時のログは出さない (起動ごとの行は価値がない)。
    // 破損した JSON は不正な設定ファイルと同じ失敗経路で既定値へ復帰する。
    public sealed class JsonSettingsStore : ISettingsStore
    {
        private readonly string _filePath;
        private readonly ILogger _logger;

        /// <summary>
        /// Both arguments are optional: a null logger becomes the no-op logger, and a null path
        /// selects AppPaths.SettingsFilePath, so the store can be pointed at any file.
        /// </summary>
        public JsonSettingsStore(ILogger logger = null, string filePath = null)
        {
            _logger = logger ?? NullLogger.Instance;
            _filePath = filePath ?? AppPaths.SettingsFilePath;
        }

        public VbeForgeSettings Load()
        {
            try
            {
                if (!File.Exists(_filePath))
                {
                    return new VbeForgeSettings();
                }

                using (FileStream stream = File.OpenRead(_filePath))
                {
                    // An empty file returns defaults without going through the serializer, so no
                    // warning is logged for it.
                    if (stream.Length == 0)
                    {
                        return new VbeForgeSettings();
                    }

                    DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(VbeForgeSettings));
                    // A root object of another type, or null, also falls back to defaults.
                    return serializer.ReadObject(stream) as VbeForgeSettings ?? new VbeForgeSettings();
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is SerializationException)
            {
                // exception details may contain the settings file path → Debug only
                _logger.Warn("設定ファイルを読み込めませんでした。既定値を使用します。");
                _logger.Debug(ex.ToString());
                return new VbeForgeSettings();
            }
        }

        // ディレクトリ作成を含め、書き込みの失敗は例外でなく false で返す。
        // 保存失敗してもアドイン操作は止めない。
        public bool Save(VbeForgeSettings settings)
        {
            // A null argument returns false without writing or logging anything.
            if (settings == null)
            {
                return false;
            }

            try
            {
                string directory = Path.GetDirectoryName(_filePath);
                // A bare file name has no directory part, so directory creation is skipped. A
                // directory that cannot be created returns false without a log entry.
                if (!string.IsNullOrEmpty(directory) && !AppPaths.EnsureDirectory(directory))
                {
                    return false;
                }

                // MemoryStream へ直列化してから一度に書く (BOM なし UTF-8)。
                MemoryStream body = new MemoryStream();
                try
                {
                    DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(VbeForgeSettings));
                    serializer.WriteObject(body, settings);
                    // The file is opened only after serialization has succeeded, so a serializer
                    // failure leaves the existing file untouched.
                    File.WriteAllBytes(_filePath, body.ToArray());
                    return true;
                }
                finally
                {
                    body.Dispose();
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is SerializationException)
            {
                // exception details may contain the settings file path → Debug only
                _logger.Warn("設定ファイルを保存できませんでした。");
                _logger.Debug(ex.ToString());
                return false;
            }
        }
    }
}
