/*
 * Exposes the import command to the macro editor as a COM-registered add-in. The menu caption, tag
 * and tooltip come from the constants here. ExecuteCommand builds a fresh ImportCommand on each
 * run from the project provider, settings store and logger taken from VbeAddInBase.
 */
using System;
using System.Runtime.InteropServices;
using VBEForge.Core.AddIn;
using VBEForge.Core.Logging;
using VBEForge.Core.Settings;
using VBEForge.Import.Commands;

namespace VBEForge.Import.AddIn;

/// <summary>
/// 「VBE Forge Import」アドインの受け口。
/// </summary>
[ComVisible(true)]
[ClassInterface(ClassInterfaceType.None)]
[Guid(ImportAddIn.ClassId)]
[ProgId(ImportAddIn.ProgIdValue)]
public sealed class ImportAddIn : VbeAddInBase
{
    /// <summary>
    /// The COM class id and ProgId used for registration; changing either one makes this a
    /// different COM class.
    /// </summary>
    public const string ClassId = "5EF6B885-6732-41A5-8D08-2A2085A21A44";
    public const string ProgIdValue = "VBEForge.Import.ImportAddIn";
    public const string FriendlyName = ImportProductInfo.ProductName;
    public const string DescriptionText = ImportProductInfo.Description;

    protected override string ProductName => FriendlyName;
    protected override string MenuCaption => FriendlyName;
    protected override string MenuTag => "VBEForge.Import.MenuItem";
    protected override string MenuTooltip => DescriptionText;

    protected override void ExecuteCommand()
    {
        var projectProvider = ProjectProvider;
        // Without a project provider the command does nothing at all.
        if (projectProvider is null)
        {
            return;
        }

        new ImportCommand(projectProvider, SettingsStore, Logger).Execute();
    }
}
