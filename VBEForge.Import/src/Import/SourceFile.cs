/*
 * Reads macro source files from a folder and describes each one as a SourceFile for the planner.
 * The scanner picks files by extension, reads them and checks for a sibling .frx, then hands each
 * to the parser. The parser derives the component name and two flags that later decide skips. The
 * name comes from the VB_Name attribute, then from the export banner, then from the file name.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using VBEForge.Core.Logging;
using VBEForge.Core.Vbe;

namespace VBEForge.Import.Import;

/// <summary>インポート元フォルダ内の1ファイル。</summary>
public sealed class SourceFile
{
    public SourceFile(
        string filePath,
        VbeComponentType kind,
        string componentName,
        string content,
        bool looksLikeDocumentModule,
        bool missingCompanionFile)
    {
        FilePath = filePath;
        Kind = kind;
        ComponentName = componentName;
        Content = content;
        LooksLikeDocumentModule = looksLikeDocumentModule;
        MissingCompanionFile = missingCompanionFile;
    }

    /// <summary>
    /// The full path, passed as is to the project's import and replace calls.
    /// </summary>
    public string FilePath { get; }

    public VbeComponentType Kind { get; }

    /// <summary>
    /// Case is kept as written; every later comparison of this name ignores case.
    /// </summary>
    public string ComponentName { get; }

    /// <summary>
    /// The full text as read; document updates extract their code from it.
    /// </summary>
    public string Content { get; }

    /// <summary>
    /// シートまたはワークブックのモジュールとしてExportされた .cls。
    /// </summary>
    public bool LooksLikeDocumentModule { get; }

    /// <summary>対応する .frx が無い .frm。</summary>
    public bool MissingCompanionFile { get; }

    public string FileName => Path.GetFileName(FilePath);
}

/// <summary>
/// ソースファイルの解釈。
/// </summary>
public static class SourceFileParser
{
    /// <summary>
    /// Matches a line like Attribute VB_Name = "Module1" at the start of any line, because of
    /// Multiline; the captured name excludes the quotes.
    /// </summary>
    private static readonly Regex VbNamePattern = new(
        @"^\s*Attribute\s+VB_Name\s*=\s*""(?<name>[^""]+)""",
        RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.CultureInvariant);

    /// <summary>
    /// Matches a comment line that begins with ' Document module: followed by a name; the name ends
    /// at the first whitespace.
    /// </summary>
    private static readonly Regex BannerNamePattern = new(
        @"^'\s*Document module:\s*(?<name>\S+)",
        RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.CultureInvariant);

    /// <summary>エクスポートバナーの製品名行。</summary>
    internal const string ExportBannerProductLine = "VBE Forge Export";

    /// <summary>ファイル名から種類を決める。</summary>
    public static VbeComponentType GetKind(string filePath) => Path.GetExtension(filePath).ToLowerInvariant() switch
    {
        ".bas" => VbeComponentType.StandardModule,
        ".cls" => VbeComponentType.ClassModule,
        ".frm" => VbeComponentType.UserForm,
        _ => VbeComponentType.Unknown,
    };

    /// <summary>
    /// ファイル内容から解釈する。種類として取り込めないファイルは <see langword="null"/>。
    /// </summary>
    public static SourceFile? Parse(string filePath, string content, bool companionFileExists)
    {
        // The extension comparison ignores case, so .BAS counts as a standard module; any other
        // extension returns null before the content is examined.
        var kind = GetKind(filePath);
        if (kind == VbeComponentType.Unknown) return null;
        // Null content is treated as empty, which gives the file-name fallback and leaves both
        // flags false.
        content ??= string.Empty;

        var exportedByForge = HasExportBanner(content);

        // Priority: VB_Name, then the banner name (only for banner files), then the file name
        // without its extension; Sheet1.cls with no attribute and no banner gets the name Sheet1.
        var name = Match(VbNamePattern, content) ?? (exportedByForge ? Match(BannerNamePattern, content) : null) ?? Path.GetFileNameWithoutExtension(filePath);

        // Only .cls files can look like document modules. A file qualifies if it carries the
        // export banner, or if it sets both VB_PredeclaredId and VB_Exposed to True. So a banner
        // .cls counts as a document module even without those attributes.
        var looksLikeDocumentModule = kind == VbeComponentType.ClassModule &&
                                      (exportedByForge || HasDocumentModuleAttributes(content));

        // Only UserForms need the sibling .frx; other kinds never set this flag.
        var missingCompanionFile = kind == VbeComponentType.UserForm && !companionFileExists;

        return new SourceFile(filePath, kind, name, content, looksLikeDocumentModule, missingCompanionFile);
    }

    /// <summary>VBE Forge のエクスポートで書かれたファイルか。属性行ではなくコメント行の形だけを見る。</summary>
    internal static bool HasExportBanner(string content) =>
        content.TrimStart().StartsWith("'", StringComparison.Ordinal) &&
        content.IndexOf(ExportBannerProductLine, StringComparison.Ordinal) >= 0 &&
        BannerNamePattern.IsMatch(content);

    /// <summary>ドキュメントモジュールであることを示す属性があるか。</summary>
    private static bool HasDocumentModuleAttributes(string content) =>
        IsAttributeTrue(content, "VB_PredeclaredId") && IsAttributeTrue(content, "VB_Exposed");

    /// <summary>
    /// The pattern is built from the attribute name and matches a line like Attribute VB_Exposed =
    /// True, ignoring case, at the start of any line; a False value or a missing line gives false.
    /// </summary>
    private static bool IsAttributeTrue(string content, string attribute) =>
        Regex.IsMatch(
            content,
            $@"^\s*Attribute\s+{attribute}\s*=\s*True\b",
            RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.CultureInvariant);

    private static string? Match(Regex pattern, string content)
    {
        var match = pattern.Match(content);
        // Whitespace around the captured name is trimmed; a failed match returns null, so the
        // caller's ?? chain moves on to the next source.
        return match.Success ? match.Groups["name"].Value.Trim() : null;
    }
}

/// <summary>取り込み元フォルダのスキャン。</summary>
public sealed class SourceFileScanner
{
    private readonly Core.Logging.ILogger _logger;

    public SourceFileScanner(Core.Logging.ILogger? logger = null)
    {
        _logger = logger ?? Core.Logging.NullLogger.Instance;
    }

    /// <summary>取り込み候補をファイル名の昇順で返す。読み込めないファイルはスキップします。</summary>
    public System.Collections.Generic.IReadOnlyList<SourceFile> Scan(string directory)
    {
        var results = new System.Collections.Generic.List<SourceFile>();
        // Only the top folder is listed, and files with unknown extensions are dropped here.
        // Sorting by file name while ignoring case fixes the order, and with it which file wins a
        // duplicate name in the planner.
        var paths = System.IO.Directory.EnumerateFiles(directory)
            .Where(path => SourceFileParser.GetKind(path) != VbeComponentType.Unknown)
            .OrderBy(path => System.IO.Path.GetFileName(path), System.StringComparer.OrdinalIgnoreCase);

        foreach (var path in paths)
        {
            try
            {
                // On .NET Framework, Encoding.Default reads the file with the system ANSI code
                // page.
                var content = System.IO.File.ReadAllText(path, System.Text.Encoding.Default);
                // ChangeExtension swaps the last extension, so Form1.frm is checked against
                // Form1.frx; the parser ignores the result for other kinds.
                var companion = System.IO.File.Exists(System.IO.Path.ChangeExtension(path, ".frx"));
                var parsed = SourceFileParser.Parse(path, content, companion);
                if (parsed is not null) results.Add(parsed);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                _logger.Error($"ファイルを読み込めませんでした: {System.IO.Path.GetFileName(path)}", ex);
            }
        }

        _logger.Info($"取り込み候補: {results.Count} 件 ({directory})");
        return results;
    }
}
