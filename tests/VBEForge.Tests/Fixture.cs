/*
 * Builds source folders for tests and opens them as projects. Each folder sits under a fresh GUID
 * directory in the temp path and holds module text in the exported file formats. Bas, Cls and Frm
 * produce that text. Book1 is the shared sample project, Open loads folders into a new VBE, and
 * Names lists the active project's components in order.
 */
using System;
using System.IO;
using System.Linq;
using VbeStandIn;

namespace VBEForge.Tests
{
    /// <summary>Workbook folders in a temporary directory, opened as projects in the VBE stand-in.</summary>
    internal static class Fixture
    {
        internal static string Folder(string name, params (string File, string Text)[] files)
        {
            // The random GUID segment keeps folders apart even when names repeat, as when Book2 is
            // created twice in one test.
            string directory = Path.Combine(Path.GetTempPath(), "vbeforge-tests", Guid.NewGuid().ToString("N"), name);
            Directory.CreateDirectory(directory);
            foreach ((string file, string text) in files)
            {
                File.WriteAllText(Path.Combine(directory, file), text);
            }
            return directory;
        }

        internal static string Bas(string name, string code) => $"Attribute VB_Name = \"{name}\"\r\n{code}\r\n";

        /// <summary>
        /// The document flag sets both VB_PredeclaredId and VB_Exposed. A bool formats as True or
        /// False, which the parser test relies on when it replaces that text.
        /// </summary>
        internal static string Cls(string name, string code, bool document = false) =>
            "VERSION 1.0 CLASS\r\nBEGIN\r\n  MultiUse = -1  'True\r\nEND\r\n" +
            $"Attribute VB_Name = \"{name}\"\r\nAttribute VB_PredeclaredId = {document}\r\nAttribute VB_Exposed = {document}\r\n{code}\r\n";

        /// <summary>
        /// Doubled braces produce literal braces in the interpolated string. The form holds one
        /// button named OkButton.
        /// </summary>
        internal static string Frm(string name, string code) =>
            $"VERSION 5.00\r\nBegin {{C62A69F0-16DC-11CE-9E98-00AA00574A4F}} {name}\r\n   Caption = \"{name}\"\r\n" +
            $"   Begin Forms.CommandButton OkButton\r\n      Caption = \"OK\"\r\n   End\r\nEnd\r\nAttribute VB_Name = \"{name}\"\r\n{code}\r\n";

        /// <summary>A standard module, a class, a UserForm with its .frx and a sheet module.</summary>
        internal static string Book1() => Folder("Book1",
            ("Module1.bas", Bas("Module1", "Sub A()\r\n    Debug.Print 1\r\nEnd Sub")),
            ("Class1.cls", Cls("Class1", "Public Value As Long")),
            ("UserForm1.frm", Frm("UserForm1", "Private Sub OkButton_Click()\r\nEnd Sub")),
            ("UserForm1.frx", "designer"),
            ("Sheet1.cls", Cls("Sheet1", "Private Sub Worksheet_Activate()\r\nEnd Sub", true)));

        internal static VBE Open(params string[] folders)
        {
            var vbe = new VBE();
            foreach (string folder in folders)
            {
                // Folders are opened in argument order, and tests index projects by that order.
                Workbooks.Open(vbe, folder);
            }
            return vbe;
        }

        internal static string[] Names(VBE vbe) =>
            vbe.ActiveVBProject.VBComponents.List.Select(component => component.Name).ToArray();
    }
}
