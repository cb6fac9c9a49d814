/*
 * Holds the diff view's last comparison target and its display options as a data contract. After
 * deserialization it restores default strings, because the serializer fills members without
 * running the property initializers.
 */
using System.Runtime.Serialization;

namespace VBEForge.Core.Settings
{
    /// <summary>
    /// ソース比較の設定。比較対象の種別・相手パスと表示オプションを覚える。
    /// </summary>
    [DataContract(Name = "Diff", Namespace = "")]
    public sealed class DiffSettings
    {
        /// <summary>
        /// These constants are the values written as defaults. LastTargetKind and ViewMode are
        /// plain strings, so an unrecognised value read from the file is kept as it is.
        /// </summary>
        public const string TargetKindFolder = "Folder";
        public const string TargetKindProject = "Project";

        // 表示モードの区分。
        public const string ViewModeSideBySide = "SideBySide";
        public const string ViewModeUnified = "Unified";

        [DataMember(Name = "LastTargetKind", Order = 0)]
        public string LastTargetKind { get; set; } = TargetKindFolder;

        [DataMember(Name = "LastTargetDirectory", Order = 1)]
        public string LastTargetDirectory { get; set; } = string.Empty;

        [DataMember(Name = "LastTargetProjectPath", Order = 2)]
        public string LastTargetProjectPath { get; set; } = string.Empty;

        // 既定 ON。
        [DataMember(Name = "IgnoreTrailingWhitespace", Order = 3)]
        public bool IgnoreTrailingWhitespace { get; set; } = true;

        [DataMember(Name = "IgnoreCase", Order = 4)]
        public bool IgnoreCase { get; set; } = true;

        [DataMember(Name = "ShowDifferencesOnly", Order = 5)]
        public bool ShowDifferencesOnly { get; set; } = true;

        // 表示モード。前回のまま開く。
        [DataMember(Name = "ViewMode", Order = 6)]
        public string ViewMode { get; set; } = ViewModeSideBySide;

        /// <summary>
        /// Runs after the serializer has filled the members. Any string missing from the JSON or
        /// written as null is reset to its initializer default; for example, a file without
        /// ViewMode reopens side by side. The bool options are not touched here.
        /// </summary>
        [OnDeserialized]
        internal void OnDeserialized(StreamingContext context)
        {
            if (LastTargetKind == null) { LastTargetKind = TargetKindFolder; }
            if (LastTargetDirectory == null) { LastTargetDirectory = string.Empty; }
            if (LastTargetProjectPath == null) { LastTargetProjectPath = string.Empty; }
            if (ViewMode == null) { ViewMode = ViewModeSideBySide; }
        }
    }
}
