namespace VBEForge.Diff.Diff
{
    /// <summary>差分の 1 行。Unchanged は両側にあり、Deleted は左側のみ、Inserted は右側のみ。</summary>
    public sealed class DiffLine
    {
        public DiffLine(DiffLineKind kind, CodeLine? left, CodeLine? right)
        {
            Kind = kind;
            Left = left;
            Right = right;
        }

        public DiffLineKind Kind { get; }
        public CodeLine? Left { get; }
        public CodeLine? Right { get; }

        /// <summary>
        /// Left is preferred, so an Unchanged line shows the current project's text even when the two
        /// sides differ only in case or trailing spaces.
        /// </summary>
        public string Text => (Left ?? Right)?.Text ?? string.Empty;
    }
}
