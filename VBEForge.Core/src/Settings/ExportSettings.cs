/*
 * Export options persisted as a data contract. The overwrite mode is exposed as an enum but stored
 * as its name in a private string member, so the JSON keeps readable text under the key
 * OverwriteMode.
 */
using System;
using System.Runtime.Serialization;

namespace VBEForge.Core.Settings
{
    [DataContract(Name = "Export", Namespace = "")]
    public sealed class ExportSettings
    {
        /// <summary>
        /// The getter parses the stored text ignoring case, so "confirm" reads as Confirm, and null
        /// or unparseable text falls back to Confirm. The setter writes the enum name back into the
        /// text member.
        /// </summary>
        [IgnoreDataMember]
        public OverwriteMode OverwriteMode
        {
            get
            {
                OverwriteMode mode;
                return Enum.TryParse(OverwriteModeText, true, out mode)
                    ? mode
                    : OverwriteMode.Confirm;
            }
            set
            {
                OverwriteModeText = value.ToString();
            }
        }

        [DataMember(Name = "LastOutputDirectory", Order = 0)]
        public string LastOutputDirectory { get; set; } = string.Empty;

        [DataMember(Name = "OverwriteMode", Order = 1)]
        private string OverwriteModeText { get; set; } = OverwriteMode.Confirm.ToString();

        [DataMember(Name = "SkipEmptyDocumentModules", Order = 2)]
        public bool SkipEmptyDocumentModules { get; set; }

        [OnDeserialized]
        internal void OnDeserialized(StreamingContext context)
        {
            if (LastOutputDirectory == null) { LastOutputDirectory = string.Empty; }
            if (OverwriteModeText == null) { OverwriteModeText = OverwriteMode.Confirm.ToString(); }
        }
    }
}
