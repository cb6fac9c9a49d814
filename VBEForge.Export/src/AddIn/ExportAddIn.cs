/*
 * Defines a COM-visible VBE add-in for the export feature. Its menu caption and tooltip come from
 * ExportProductInfo. When run, it builds an ExportCommand from the project provider, settings
 * store and logger that the base class supplies, then executes it.
 */
using System.Runtime.InteropServices;
using VBEForge.Core.AddIn;
using VBEForge.Export.Commands;

namespace VBEForge.Export.AddIn
{
    // Export機能専用のAdd-in。VBE上に独立したメニューを追加する。
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid(ClassId)]
    [ProgId(ProgIdValue)]
    public sealed class ExportAddIn : VbeAddInBase
    {
        /// <summary>
        /// These constants feed the Guid and ProgId attributes, so changing either value changes
        /// the identity the add-in is registered under.
        /// </summary>
        public const string ClassId = "51F7A628-0985-40B6-ACDD-42EE0A4C302A";
        public const string ProgIdValue = "VBEForge.Export.ExportAddIn";
        public const string FriendlyName = VBEForge.Export.ExportProductInfo.ProductName;
        public const string DescriptionText = VBEForge.Export.ExportProductInfo.Description;

        protected override string ProductName
        {
            get { return FriendlyName; }
        }

        protected override string MenuCaption
        {
            get { return FriendlyName; }
        }

        protected override string MenuTag
        {
            get { return "VBEForge.Export.MenuItem"; }
        }

        protected override string MenuTooltip
        {
            get { return DescriptionText; }
        }

        protected override void ExecuteCommand()
        {
            var projectProvider = ProjectProvider;
            // Without a provider there is no project to export, so the command ends silently with
            // no message.
            if (projectProvider == null)
            {
                return;
            }

            var command = new ExportCommand(projectProvider, SettingsStore, Logger);
            command.Execute();
        }
    }
}
