/*
 * Root of the settings tree, grouping the export, import and diff sections. The hook replaces any
 * section the JSON omits or sets to null with a fresh default instance, so a file holding only an
 * Export object still yields usable Import and Diff objects.
 */
using System.Runtime.Serialization;

namespace VBEForge.Core.Settings
{
    // 新しい設定フィールドは null うけ用の OnDeserialized と既定初期化子に加える。
    [DataContract(Name = "Settings", Namespace = "")]
    public sealed class VbeForgeSettings
    {
        [DataMember(Name = "Export", Order = 0)]
        public ExportSettings Export { get; set; } = new ExportSettings();

        [DataMember(Name = "Import", Order = 1)]
        public ImportSettings Import { get; set; } = new ImportSettings();

        [DataMember(Name = "Diff", Order = 2)]
        public DiffSettings Diff { get; set; } = new DiffSettings();

        [OnDeserialized]
        internal void OnDeserialized(StreamingContext context)
        {
            if (Export == null) { Export = new ExportSettings(); }
            if (Import == null) { Import = new ImportSettings(); }
            if (Diff == null) { Diff = new DiffSettings(); }
        }
    }
}
