using VBEForge.Core.Vbe;

namespace VBEForge.Core.Sources
{
    /// <summary>
    /// One VBA source file on disk:
    /// .bas = standard module, .cls = class module,
    /// .frm = UserForm (the designer is in the <c>.frx</c> companion beside it).
    /// </summary>
    public sealed class SourceFile
    {
        /// <summary>
        /// Stores values only; nothing is checked. Parse is what works out these flags.
        /// </summary>
        public SourceFile(string filePath, VbeComponentType kind, string componentName,
            string content, bool looksLikeDocumentModule, bool missingCompanionFile)
        {
            FilePath = filePath;
            Kind = kind;
            ComponentName = componentName;
            Content = content;
            LooksLikeDocumentModule = looksLikeDocumentModule;
            MissingCompanionFile = missingCompanionFile;
        }

        /// <summary>Full path of the source file.</summary>
        public string FilePath { get; }

        /// <summary>Component kind implied by the extension.</summary>
        public VbeComponentType Kind { get; }

        /// <summary>
        /// Component name: <c>VB_Name</c> when present, otherwise the export banner's
        /// <c>Document module: &lt;CodeName&gt;</c>, otherwise the file name.
        /// </summary>
        public string ComponentName { get; }

        /// <summary>File content as read.</summary>
        public string Content { get; }

        /// <summary>
        /// A class file that apparently belongs to an Excel document module (it is
        /// exported with <c>VB_PredeclaredId = True</c> / <c>VB_Exposed = True</c> and/or
        /// carries the export banner).
        /// </summary>
        public bool LooksLikeDocumentModule { get; }

        /// <summary>True when this .frm has no matching .frx, so its designer cannot be imported.</summary>
        public bool MissingCompanionFile { get; }

        /// <summary>File name (plus extension) for display.</summary>
        public string FileName => System.IO.Path.GetFileName(FilePath);
    }
}
