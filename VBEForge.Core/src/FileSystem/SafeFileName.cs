/*
 * Builds a usable file name by replacing each character the platform reports as invalid with '_',
 * then trimming trailing spaces and dots.
 */
using System.IO;
using System.Linq;

namespace VBEForge.Core.FileSystem
{
    /// <summary>
    /// ファイル名として安全な文字列を作る静的ヘルパー。
    /// </summary>
    public static class SafeFileName
    {
        private const char ReplacementChar = '_';

        public static string Sanitize(string name)
        {
            // Null, empty or whitespace-only input yields "_", so callers always get a non-empty
            // name.
            if (string.IsNullOrWhiteSpace(name)) return ReplacementChar.ToString();

            var invalid = Path.GetInvalidFileNameChars();
            var sb = new System.Text.StringBuilder(name.Length);
            foreach (var ch in name)
            {
                bool isInvalid = false;
                foreach (var inv in invalid) { if (ch == inv) { isInvalid = true; break; } }
                sb.Append(isInvalid ? ReplacementChar : ch);
            }

            // Example on Windows: "a:b. " becomes "a_b. " and then "a_b"; input of only dots trims
            // to empty and falls back to "_".
            var result = sb.ToString().TrimEnd(' ', '.');
            return result.Length == 0 ? ReplacementChar.ToString() : result;
        }
    }
}
