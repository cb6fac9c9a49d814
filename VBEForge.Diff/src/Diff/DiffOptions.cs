/*
 * Holds the two comparison switches read by CodeNormalizer.KeyOf. Both default to true, so by
 * default trailing blanks and letter case do not count as differences.
 */
namespace VBEForge.Diff.Diff
{
    /// <summary>差分を判定するときの比較方法。</summary>
    public sealed class DiffOptions
    {
        public DiffOptions(bool ignoreTrailingWhitespace = true, bool ignoreCase = true)
        {
            IgnoreTrailingWhitespace = ignoreTrailingWhitespace;
            IgnoreCase = ignoreCase;
        }

        /// <summary>行末の半角スペースとタブの違いを同じ行とみなす。</summary>
        public bool IgnoreTrailingWhitespace { get; }

        /// <summary>大文字と小文字の違いを同じ行とみなす。</summary>
        public bool IgnoreCase { get; }
    }
}
