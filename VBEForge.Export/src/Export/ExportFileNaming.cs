/*
 * Maps a component type to an output extension and builds the paths that ProjectExporter uses both
 * for writing and for detecting existing files. GetExtension is the single switch. ShouldExport,
 * GetFilePath and GetAffectedFilePaths all treat its null result as an unsupported type, so a type
 * with no case is filtered out everywhere at once.
 */
using System.Collections.Generic;
using System.IO;
using VBEForge.Core.FileSystem;
using VBEForge.Core.Vbe;

namespace VBEForge.Export.Export
{
    /// <summary>
    /// コンポーネント名からエクスポート先のファイルパスを決める。
    /// ドキュメントモジュールは .cls として出力する。
    /// </summary>
    public static class ExportFileNaming
    {
        public const string StandardModuleExtension = ".bas";
        public const string ClassModuleExtension = ".cls";
        public const string UserFormExtension = ".frm";
        /// <summary>
        /// Never passed to an exporter here; it is only used to find a form's companion file for
        /// the conflict check.
        /// </summary>
        public const string UserFormBinaryExtension = ".frx";

        public static bool ShouldExport(IVbeComponent component)
        {
            return GetExtension(component.ComponentType) != null;
        }

        /// <summary>対象外の種別では null を返す。</summary>
        public static string GetExtension(VbeComponentType componentType)
        {
            switch (componentType)
            {
                case VbeComponentType.StandardModule:
                    return StandardModuleExtension;
                case VbeComponentType.ClassModule:
                    return ClassModuleExtension;
                case VbeComponentType.UserForm:
                    return UserFormExtension;
                // Document modules share .cls with class modules, matching the extension
                // ComponentExporter keeps when it falls back to writing raw source.
                case VbeComponentType.Document:
                    return ClassModuleExtension;
                default:
                    return null;
            }
        }

        /// <summary>対象外の種別では null を返す。</summary>
        public static string GetFilePath(IVbeComponent component, string outputDirectory)
        {
            string extension = GetExtension(component.ComponentType);
            if (extension == null)
            {
                return null;
            }
            // Example: with outputDirectory out and a standard module named Module1 that Sanitize
            // leaves unchanged, the result is out\Module1.bas.
            return Path.Combine(outputDirectory, SafeFileName.Sanitize(component.Name) + extension);
        }

        /// <summary>
        /// そのコンポーネントの出力で上書きされ得るファイルの一覧。
        /// UserForm は本体と対になる .frx が同じフォルダに存在するため、
        /// 上書きの有無の判定ではそちらも見る。
        /// </summary>
        public static IReadOnlyList<string> GetAffectedFilePaths(IVbeComponent component, string outputDirectory)
        {
            string primaryPath = GetFilePath(component, outputDirectory);
            if (primaryPath == null)
            {
                // Returns an empty list, not null, so HasConflict finds no conflict for
                // unsupported types.
                return new string[0];
            }
            if (component.ComponentType != VbeComponentType.UserForm)
            {
                return new[] { primaryPath };
            }
            // ChangeExtension swaps only the last extension, so out\Form1.frm becomes
            // out\Form1.frx.
            string binaryPath = Path.ChangeExtension(primaryPath, UserFormBinaryExtension);
            return new[] { primaryPath, binaryPath };
        }
    }
}
