namespace VBEForge.Diff.Diff
{
    /// <summary>1 行分のコード。<see cref="Number"/> は 1 始まりの行番号（表示用）、<see cref="Text"/> は改行を含まない行本文。</summary>
    public sealed class CodeLine
    {
        /// <summary>
        /// number keeps the original position even when surrounding blank lines are dropped.
        /// </summary>
        public CodeLine(int number, string text)
        {
            Number = number;
            Text = text;
        }

        public int Number { get; }
        public string Text { get; }
    }
}
