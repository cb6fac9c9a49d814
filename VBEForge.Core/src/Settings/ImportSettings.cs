/*
 * Import options persisted as a data contract. The deserialization hook restores only the source
 * directory, turning a missing or null value into an empty string.
 */
using System.Runtime.Serialization;

namespace VBEForge.Core.Settings
{
    /// <summary>
    /// ソース取り込みの設定。前回使った入力元フォルダを覚える。
    /// </summary>
    [DataContract(Name = "Import", Namespace = "")]
    public sealed class ImportSettings
    {
        [DataMember(Name = "LastSourceDirectory", Order = 0)]
        public string LastSourceDirectory { get; set; } = string.Empty;

        /// <summary>
        /// 文書モジュールも取り込むか。既定 ON。
        /// </summary>
        [DataMember(Name = "IncludeDocumentModules", Order = 1)]
        public bool IncludeDocumentModules { get; set; } = true;

        /// <summary>
        /// IncludeDocumentModules is left as it was read; its true default applies only to newly
        /// constructed instances.
        /// </summary>
        [OnDeserialized]
        internal void OnDeserialized(StreamingContext context)
        {
            if (LastSourceDirectory == null) { LastSourceDirectory = string.Empty; }
        }
    }
}
