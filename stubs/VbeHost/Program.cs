// Stand-in for the host's part of the Visual Basic Editor (VBE): opens workbook folders as projects,
// connects the three add-ins as the VBE does at start-up, clicks one Add-Ins menu item and prints the
// active project afterwards. No workbook folder is changed.
using System;
using System.IO;
using System.Linq;
using VBEForge.Core.AddIn;
using VBEForge.Core.Vbe.Interop;
using VBEForge.Diff.AddIn;
using VBEForge.Export.AddIn;
using VBEForge.Import.AddIn;

namespace VbeStandIn
{
    public static class Workbooks
    {
        /// <summary>
        /// Opens a folder of .bas/.cls/.frm files as one project named after the folder; the first
        /// project opened becomes the active one.
        /// </summary>
        public static VBProject Open(VBE vbe, string folder)
        {
            string path = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar);
            var project = new VBProject(Path.GetFileName(path), path);
            foreach (string file in Directory.GetFiles(path)
                         .Where(file => new[] { ".bas", ".cls", ".frm" }.Contains(Path.GetExtension(file).ToLowerInvariant()))
                         .OrderBy(file => file, StringComparer.OrdinalIgnoreCase))
            {
                project.VBComponents.Load(file, true);
            }
            vbe.VBProjects.List.Add(project);
            vbe.ActiveVBProject = vbe.ActiveVBProject ?? project;
            return project;
        }
    }

    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: VbeHost \"<menu caption>\" [workbook folder ...]");
                return 2;
            }

            var vbe = new VBE();
            foreach (string folder in args.Skip(1))
            {
                Workbooks.Open(vbe, folder);
            }

            VbeAddInBase[] addIns = { new ImportAddIn(), new DiffAddIn(), new ExportAddIn() };
            Array custom = new object[0];
            foreach (VbeAddInBase addIn in addIns)
            {
                addIn.OnConnection(vbe, ExtConnectMode.Startup, null, ref custom);
            }
            foreach (VbeAddInBase addIn in addIns)
            {
                addIn.OnStartupComplete(ref custom);
            }

            CommandBarControl item = vbe.CommandBars.AllControls().FirstOrDefault(control => control.Caption == args[0]);
            if (item == null)
            {
                Console.Error.WriteLine("No menu item: " + args[0]);
            }
            item?.Execute();

            foreach (VbeAddInBase addIn in addIns)
            {
                addIn.OnBeginShutdown(ref custom);
                addIn.OnDisconnection(ExtDisconnectMode.HostShutdown, ref custom);
            }

            VBProject active = vbe.ActiveVBProject;
            if (active != null)
            {
                Console.WriteLine("== " + active.Name + " (" + active.FileName + ")");
                foreach (VBComponent component in active.VBComponents.List)
                {
                    Console.WriteLine("--- " + component.Name + " (type " + component.Type + ")");
                    foreach (string line in component.CodeModule.Text)
                    {
                        Console.WriteLine(line);
                    }
                }
            }
            return item == null ? 1 : 0;
        }
    }
}
