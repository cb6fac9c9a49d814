/*
 * Resolves the add-in's per-user folders under the local application data folder. It creates
 * folders on demand and turns I/O and permission failures into a false result, so the caller
 * decides whether to stop.
 */
using System;
using System.IO;

namespace VBEForge.Core.Settings
{
    // ユーザーデータの既定パス解決。
    // ディレクトリ作成の成否は例外でなく戻り値で返すので、失敗を理由に処理全体を
    // 中断するかは呼び出し側が判断する。
    public static class AppPaths
    {
        private const string RootFolderName = "VBEForge";

        /// <summary>
        /// Recomputed on every access by joining the local application data folder with
        /// RootFolderName. LogDirectory and SettingsFilePath both build on it.
        /// </summary>
        public static string RootDirectory
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), RootFolderName);
            }
        }

        public static string LogDirectory
        {
            get
            {
                return Path.Combine(RootDirectory, "Logs");
            }
        }

        public static string SettingsFilePath
        {
            get
            {
                return Path.Combine(RootDirectory, "settings.json");
            }
        }

        /// <summary>
        /// Returns true when the directory already exists or was created, and false on IOException
        /// or UnauthorizedAccessException. Other exception types are not caught and still
        /// propagate, such as those thrown for a null or malformed path.
        /// </summary>
        public static bool EnsureDirectory(string directory)
        {
            try
            {
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }
    }
}
