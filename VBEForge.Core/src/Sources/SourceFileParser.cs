using System;
using System.Text.RegularExpressions;
using VBEForge.Core.Vbe;

namespace VBEForge.Core.Sources
{
    /// <summary>
    /// Pure (I/O-free) interpretation of one exported source file:
    /// kind from the extension, component name from <c>VB_Name</c>, and whether a
    /// class file is the shape a document module is exported in.
    /// </summary>
    public static class SourceFileParser
    {
        /// <summary>
        /// DocumentCodeExtractor looks for the same text, so the two agree about which files carry a
        /// banner.
        /// </summary>
        internal const string ExportBannerProductLine = "VBE Forge Export";

        /// <summary>
        /// VB_Name attribute line, optionally indented with leading whitespace.
        /// </summary>
        private static readonly Regex VbNamePattern = new Regex(
            @"^\s*Attribute\s+VB_Name\s*=\s*""(?<name>[^""]+)""",
            RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.CultureInvariant);

        /// <summary>
        /// Document module line of the export banner.
        /// Only honoured together with the banner's product line, so a module
        /// coincidentally containing "Document module: X" text never matches.
        /// </summary>
        private static readonly Regex BannerNamePattern = new Regex(
            @"^'\s*Document module:\s*(?<name>\S+)",
            RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.CultureInvariant);


        /// <summary>Maps a file extension to its component kind (case-insensitive).</summary>
        public static VbeComponentType GetKind(string filePath)
        {
            // GetExtension returns an empty string for a path without an extension, so such a path
            // maps to Unknown.
            switch (System.IO.Path.GetExtension(filePath).ToLowerInvariant())
            {
                case ".bas":
                    return VbeComponentType.StandardModule;
                case ".cls":
                    return VbeComponentType.ClassModule;
                case ".frm":
                    return VbeComponentType.UserForm;
                default:
                    return VbeComponentType.Unknown;
            }
        }

        /// <summary>
        /// Interprets one source file. Returns <c>null</c> for an unsupported extension.
        /// <paramref name="companionFileExists"/> states whether the sibling .frx of a
        /// .frm exists (ignored for other kinds).
        /// </summary>
        public static SourceFile Parse(string filePath, string content, bool companionFileExists)
        {
            VbeComponentType kind = GetKind(filePath);
            if (kind == VbeComponentType.Unknown)
            {
                return null;
            }

            // Null content is treated as empty, so a file with no text still yields a SourceFile
            // named after its file name.
            content = content ?? string.Empty;

            bool hasBanner = HasExportBanner(content);
            // Falls back in order: VB_Name, then the banner name (only when the full banner is
            // present), then the file name. Example: "Sheet1.cls" with neither gives "Sheet1".
            string componentName = Match(VbNamePattern, content)
                                   ?? (hasBanner ? Match(BannerNamePattern, content) : null)
                                   ?? System.IO.Path.GetFileNameWithoutExtension(filePath);

            // Only .cls files can be flagged; a .bas or .frm with the same attributes is never
            // flagged.
            bool looksLikeDocumentModule = kind == VbeComponentType.ClassModule
                                           && (hasBanner || HasDocumentModuleAttributes(content));
            // Only a .frm can be missing its companion, so for other kinds the flag is always
            // false.
            bool missingCompanionFile = kind == VbeComponentType.UserForm && !companionFileExists;

            return new SourceFile(filePath, kind, componentName, content,
                looksLikeDocumentModule, missingCompanionFile);
        }

        /// <summary>
        /// Recognises the export banner: a leading comment, the product line and the
        /// document module line. Requires the product line so an unrelated comment
        /// block never matches.
        /// </summary>
        internal static bool HasExportBanner(string content)
        {
            // All three conditions must hold: leading comment text, the product line, and the
            // document-module line. The product line may appear anywhere in the content.
            return content.TrimStart().StartsWith("'", StringComparison.Ordinal)
                   && content.IndexOf(ExportBannerProductLine, StringComparison.Ordinal) >= 0
                   && BannerNamePattern.IsMatch(content);
        }

        /// <summary>
        /// The attribute pair the VBE writes for every exported document module
        /// (predeclared and non-creatable). Both must be <c>True</c>.
        /// </summary>
        private static bool HasDocumentModuleAttributes(string content)
        {
            return IsAttributeTrue(content, "VB_PredeclaredId")
                   && IsAttributeTrue(content, "VB_Exposed");
        }

        private static bool IsAttributeTrue(string content, string attribute)
        {
            // The attribute name is inserted into the pattern unescaped, so callers must pass
            // plain identifiers. The \b keeps a value such as "Truex" from matching.
            return Regex.IsMatch(content,
                @"^\s*Attribute\s+" + attribute + @"\s*=\s*True\b",
                RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.CultureInvariant);
        }

        private static string Match(Regex pattern, string content)
        {
            Match match = pattern.Match(content);
            // Empty strings are avoided because the name group needs at least one character, but a
            // result of only whitespace would trim to empty.
            return match.Success ? match.Groups["name"].Value.Trim() : null;
        }
    }
}
