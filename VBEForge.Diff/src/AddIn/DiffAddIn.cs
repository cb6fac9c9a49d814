/*
 * Registers a COM-visible VBE add-in whose menu caption, tag and tooltip come from the product
 * constants. When its menu item runs, it builds a DiffCommand from the base class's project
 * provider, settings store and logger and executes it.
 */
using System.Runtime.InteropServices;
using VBEForge.Core.AddIn;
using VBEForge.Diff.Commands;

namespace VBEForge.Diff.AddIn
{
    /// <summary>
    /// VBE Forge Diff の COM アドインです。
    /// ClassInterface(None) で自動生成のクラスインターフェイスを作りません。
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid(ClassId)]
    [ProgId(ProgIdValue)]
    public sealed class DiffAddIn : VbeAddInBase
    {
        /// <summary>COM の ClassId です。</summary>
        public const string ClassId = "06D8CDB6-9F57-4BCE-9FBF-F19CE77DECDD";
        public const string ProgIdValue = "VBEForge.Diff.DiffAddIn";
        public const string FriendlyName = DiffProductInfo.ProductName;
        public const string DescriptionText = DiffProductInfo.Description;

        protected override string ProductName { get { return FriendlyName; } }
        protected override string MenuCaption { get { return FriendlyName; } }
        protected override string MenuTag { get { return "VBEForge.Diff.MenuItem"; } }
        protected override string MenuTooltip { get { return DescriptionText; } }

        protected override void ExecuteCommand()
        {
            // With no project provider the click does nothing, so DiffCommand's constructor, which
            // throws on a null provider, is never reached.
            if (ProjectProvider == null) return;
            var command = new DiffCommand(ProjectProvider, SettingsStore, Logger);
            command.Execute();
        }
    }
}
