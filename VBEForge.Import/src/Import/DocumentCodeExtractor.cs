/*
 * Strips the export header, the tool's banner and attribute lines from exported module text,
 * leaving only the code to put into an existing module. Extract first normalises line breaks, then
 * runs the steps in a set order. The header goes first, so the banner check sees the first line
 * after it. Attribute lines are then removed wherever they occur, and finally the outer blank
 * lines. The output lines are joined with CRLF.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VBEForge.Import.Import;

/// <summary>
/// ドキュメントモジュールのファイルから、既存モジュールへ流し込むコードを取り出す。
/// </summary>
/// <remarks>
/// 仕様:
///   入力ファイルの内容:
///     VERSION 1.0 CLASS / BEGIN / END / Attribute行 / 実際のコード
///   取り出す内容: VERSION〜ENDの見出し部分とAttribute行を除いた、実際のコード部分
/// 純粋なロジックなので、Excelに依存しない。
/// </remarks>
public static class DocumentCodeExtractor
{
    /// <summary>
    /// ファイルの内容からコード本体を取り出す。
    /// </summary>
    public static string Extract(string? content)
    {
        // Null and empty input both give an empty string, so callers never receive null.
        if (string.IsNullOrEmpty(content))
        {
            return string.Empty;
        }

        // 改行コードが混在しても同じ結果になるよう、ここで統一する。
        List<string> lines = content
            .Replace("\r\n", "\n")
            .Replace('\r', '\n')
            .Split('\n')
            .ToList();

        // \r\n is replaced before a lone \r; in the other order each CRLF would become two breaks
        // and add blank lines. For example, VERSION 1.0 CLASS, BEGIN, MultiUse = -1, END,
        // Attribute VB_Name = "Sheet1", Sub A(), End Sub leaves only Sub A() and End Sub.
        RemoveHeaderBlock(lines);
        RemoveExportBanner(lines);
        // Removes every line that starts with Attribute and a space, anywhere in the file and
        // ignoring case, not only at the top.
        lines.RemoveAll(IsAttributeLine);
        TrimBlankLines(lines);

        // Blank lines inside the code are kept; only leading and trailing ones were trimmed.
        return string.Join("\r\n", lines);
    }

    /// <summary>
    /// 「VERSION ... END」の見出し部分を除く。
    /// </summary>
    private static void RemoveHeaderBlock(List<string> lines)
    {
        // The header is recognised only when the first non-blank line starts with VERSION followed
        // by a space, ignoring case.
        int first = FirstNonBlank(lines);
        if (first < 0 || !lines[first].TrimStart().StartsWith("VERSION ", StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        // The block ends at the first line that is exactly END after trimming, ignoring case, so
        // End Sub never matches. Without such a line, only the VERSION line is dropped.
        int end = lines.FindIndex(first, line => line.Trim().Equals("END", StringComparison.OrdinalIgnoreCase));
        if (end < 0)
        {
            lines.RemoveAt(first);
            return;
        }

        lines.RemoveRange(first, end - first + 1);
    }

    /// <summary>
    /// VBE Forgeが出力した注釈ブロックを除く。
    /// </summary>
    private static void RemoveExportBanner(List<string> lines)
    {
        // The banner must be the first non-blank line left after the header. A banner that appears
        // further down stays in the code.
        int first = FirstNonBlank(lines);
        if (first < 0 || !IsBannerRule(lines[first]))
        {
            return;
        }

        // Searching from first + 1 stops the opening rule from matching itself as the closing one.
        int closing = lines.FindIndex(first + 1, IsBannerRule);
        if (closing < 0)
        {
            return;
        }

        // VBE Forgeの書き出し先頭にあるブロックだけを対象とする。
        bool isExportBanner = lines.Skip(first).Take(closing - first + 1)
            .Any(line => line.IndexOf(SourceFileParser.ExportBannerProductLine, StringComparison.Ordinal) >= 0);
        // The block is removed only if some line between and including the two rules contains VBE
        // Forge Export, matched case-sensitively. Other comment blocks framed by rules are kept.
        if (isExportBanner)
        {
            lines.RemoveRange(first, closing - first + 1);
        }
    }

    /// <summary>
    /// A rule is a comment whose text, after leading quotes and spaces, starts with four equals
    /// signs; both ' ==== and '''===== qualify.
    /// </summary>
    private static bool IsBannerRule(string line)
    {
        string trimmed = line.Trim();
        return trimmed.StartsWith("'", StringComparison.Ordinal)
            && trimmed.TrimStart('\'', ' ').StartsWith("====", StringComparison.Ordinal);
    }

    private static bool IsAttributeLine(string line)
    {
        return line.TrimStart().StartsWith("Attribute ", StringComparison.OrdinalIgnoreCase);
    }

    private static int FirstNonBlank(List<string> lines)
    {
        return lines.FindIndex(line => line.Trim().Length > 0);
    }

    private static void TrimBlankLines(List<string> lines)
    {
        while (lines.Count > 0 && lines[0].Trim().Length == 0)
        {
            lines.RemoveAt(0);
        }
        while (lines.Count > 0 && lines[lines.Count - 1].Trim().Length == 0)
        {
            lines.RemoveAt(lines.Count - 1);
        }
    }
}
