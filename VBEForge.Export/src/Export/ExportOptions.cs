/*
 * Immutable export settings built from the options dialog. The directory is rejected when it is
 * null, empty or whitespace, but it is stored as given, without trimming; the dialog trims it
 * before constructing this object.
 */
using System;
using VBEForge.Core.Export;

namespace VBEForge.Export.Export
{
    /// <summary>
    /// VBEForge.Export の出力設定
    /// <para>SkipEmptyDocumentModules: ドキュメントモジュールのうちコードが空のものを出力対象から除外する</para>
    /// </summary>
    public sealed class ExportOptions
    {
        public ExportOptions(string outputDirectory, bool skipEmptyDocumentModules = false)
        {
            if (string.IsNullOrWhiteSpace(outputDirectory))
            {
                throw new ArgumentException("出力先フォルダが指定されていません。", nameof(outputDirectory));
            }
            OutputDirectory = outputDirectory;
            SkipEmptyDocumentModules = skipEmptyDocumentModules;
        }

        public string OutputDirectory { get; }

        public bool SkipEmptyDocumentModules { get; }
    }
}
