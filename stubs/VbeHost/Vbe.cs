// Stand-in for the Visual Basic Editor (VBE) of Excel, which these machines lack: the plain object
// model of projects, components and code that VBE Forge reaches late-bound. Only the members that
// the add-ins call are public.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace VbeStandIn
{
    public sealed class VBE
    {
        /// <summary>Null while no project is open.</summary>
        public VBProject ActiveVBProject { get; set; }

        public VBProjects VBProjects { get; } = new VBProjects();

        public CommandBars CommandBars { get; } = new CommandBars();

        public Events Events { get; } = new Events();
    }

    public sealed class VBProjects
    {
        internal readonly List<VBProject> List = new List<VBProject>();

        public int Count => List.Count;

        public VBProject Item(int index) => List[index - 1];
    }

    public sealed class VBProject
    {
        public VBProject(string name, string fileName)
        {
            Name = name;
            FileName = fileName;
            VBComponents = new VBComponents();
        }

        public string Name { get; }

        public string FileName { get; }

        /// <summary>0 = none, 1 = locked for viewing.</summary>
        public int Protection { get; set; }

        public VBComponents VBComponents { get; }
    }

    public sealed class VBComponents
    {
        internal readonly List<VBComponent> List = new List<VBComponent>();

        public int Count => List.Count;

        public VBComponent Item(int index) => List[index - 1];

        /// <summary>Reads an exported file; a name already taken gets a number appended.</summary>
        public VBComponent Import(string path) => Load(path, false);

        /// <summary>
        /// Any component is removed here, document modules included, whereas the VBE raises an
        /// error when asked to remove a sheet's or workbook's module.
        /// </summary>
        public void Remove(VBComponent component) => List.Remove(component);

        /// <summary>
        /// The kind comes from the extension; with <paramref name="asWorkbook"/> a .cls exported from a
        /// sheet or workbook (VB_PredeclaredId and VB_Exposed both True) becomes a document module.
        /// </summary>
        internal VBComponent Load(string path, bool asWorkbook)
        {
            string extension = Path.GetExtension(path).ToLowerInvariant();
            var source = new List<string>(Regex.Split(File.ReadAllText(path, Encoding.Default), "\r\n|\n|\r"));
            if (source.Count > 0 && source[source.Count - 1].Length == 0) source.RemoveAt(source.Count - 1);

            var designer = new List<string>();
            if (source.Count > 0 && source[0].StartsWith("VERSION ", StringComparison.OrdinalIgnoreCase))
            {
                source.RemoveAt(0);
                int depth = 0;
                while (source.Count > 0)
                {
                    string line = source[0].Trim();
                    if (line.StartsWith("Begin", StringComparison.OrdinalIgnoreCase)) depth++;
                    else if (line.Equals("End", StringComparison.OrdinalIgnoreCase) || line.Equals("EndProperty", StringComparison.OrdinalIgnoreCase)) depth--;
                    designer.Add(source[0]);
                    source.RemoveAt(0);
                    if (depth <= 0) break;
                }
            }

            var attributes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            while (source.Count > 0 && source[0].StartsWith("Attribute ", StringComparison.OrdinalIgnoreCase))
            {
                Match match = Regex.Match(source[0], @"^Attribute\s+(\w+)\s*=\s*""?([^""]*)""?");
                if (match.Success) attributes[match.Groups[1].Value] = match.Groups[2].Value.Trim();
                source.RemoveAt(0);
            }

            int type = extension == ".cls" ? 2 : extension == ".frm" ? 3 : 1;
            if (type == 2 && asWorkbook && IsTrue(attributes, "VB_PredeclaredId") && IsTrue(attributes, "VB_Exposed")) type = 100;

            string name = attributes.TryGetValue("VB_Name", out string given) ? given : Path.GetFileNameWithoutExtension(path);
            string unique = name;
            for (int number = 1; Find(unique) != null; number++) unique = name + number;

            string frx = Path.ChangeExtension(path, ".frx");
            var component = new VBComponent(this, unique, type, source, designer,
                type == 3 && File.Exists(frx) ? File.ReadAllBytes(frx) : new byte[0]);
            List.Add(component);
            return component;
        }

        internal VBComponent Find(string name) =>
            List.FirstOrDefault(component => string.Equals(component.Name, name, StringComparison.OrdinalIgnoreCase));

        private static bool IsTrue(Dictionary<string, string> attributes, string key) =>
            attributes.TryGetValue(key, out string value) && value.Equals("True", StringComparison.OrdinalIgnoreCase);
    }

    public sealed class VBComponent
    {
        private readonly VBComponents _owner;
        private readonly List<string> _designer;
        private readonly byte[] _frx;
        private string _name;

        internal VBComponent(VBComponents owner, string name, int type, List<string> code, List<string> designer, byte[] frx)
        {
            _owner = owner;
            _name = name;
            Type = type;
            CodeModule = new CodeModule(this, code);
            _designer = designer;
            _frx = frx;
        }

        /// <summary>A name already used in the project is refused, as the VBE does.</summary>
        public string Name
        {
            get => _name;
            set
            {
                VBComponent other = _owner.Find(value);
                if (other != null && other != this)
                {
                    throw new COMException("名前が競合しています: " + value);
                }
                _name = value;
            }
        }

        /// <summary>1 standard module, 2 class module, 3 UserForm, 100 document module.</summary>
        public int Type { get; }

        public CodeModule CodeModule { get; }

        /// <summary>Writes the file in the shape the VBE exports; a UserForm gets its .frx beside it.</summary>
        public void Export(string path)
        {
            var text = new StringBuilder();
            if (Type == 3)
            {
                string frx = Path.ChangeExtension(path, ".frx");
                text.Append("VERSION 5.00\r\n");
                IEnumerable<string> designer = _designer.Count > 0 ? _designer : new[]
                {
                    "Begin {C62A69F0-16DC-11CE-9E98-00AA00574A4F} " + Name,
                    "   Caption         =   \"" + Name + "\"",
                    "   OleObjectBlob   =   \"" + Name + ".frx\":0000",
                    "End"
                };
                foreach (string line in designer)
                {
                    text.Append(Regex.Replace(line, "\"[^\"]*\\.frx\"", "\"" + Path.GetFileName(frx) + "\"")).Append("\r\n");
                }
                File.WriteAllBytes(frx, _frx);
            }
            else if (Type != 1)
            {
                text.Append("VERSION 1.0 CLASS\r\nBEGIN\r\n  MultiUse = -1  'True\r\nEND\r\n");
            }

            text.Append("Attribute VB_Name = \"").Append(Name).Append("\"\r\n");
            if (Type != 1)
            {
                string document = Type == 100 ? "True" : "False";
                text.Append("Attribute VB_PredeclaredId = ").Append(Type == 2 ? "False" : "True").Append("\r\n");
                text.Append("Attribute VB_Exposed = ").Append(document).Append("\r\n");
            }
            foreach (string line in CodeModule.Text)
            {
                text.Append(line).Append("\r\n");
            }
            File.WriteAllBytes(path, Encoding.Default.GetBytes(text.ToString()));
        }
    }

    public sealed class CodeModule
    {
        internal readonly List<string> Text;

        internal CodeModule(VBComponent parent, List<string> code)
        {
            Text = code;
            CodePane = new CodePane(parent);
        }

        public int CountOfLines => Text.Count;

        public CodePane CodePane { get; }

        public string Lines(int startLine, int count) => string.Join("\r\n", Text.GetRange(startLine - 1, count));

        public void DeleteLines(int startLine, int count) => Text.RemoveRange(startLine - 1, count);

        /// <summary>The VBE puts the text before the first procedure, or at the end of a module without one.</summary>
        public void AddFromString(string code)
        {
            List<string> added = Regex.Split(code, "\r\n|\n|\r").ToList();
            if (added.Count > 1 && added[added.Count - 1].Length == 0) added.RemoveAt(added.Count - 1);
            int first = Text.FindIndex(line => Regex.IsMatch(line, @"^\s*((Public|Private|Friend)\s+)?(Static\s+)?(Sub|Function|Property)\s", RegexOptions.IgnoreCase));
            Text.InsertRange(first < 0 ? Text.Count : first, added);
        }
    }

    public sealed class CodePane
    {
        private readonly VBComponent _component;

        internal CodePane(VBComponent component)
        {
            _component = component;
        }

        /// <summary>
        /// This does nothing here, while in the VBE it opens the code window and brings it to the
        /// front.
        /// </summary>
        public void Show()
        {
        }

        /// <summary>The stand-in has no code window, so it says which module and line is shown.</summary>
        public void SetSelection(int startLine, int startColumn, int endLine, int endColumn)
        {
            // The column and end-line arguments are ignored and nothing is selected, whereas the
            // VBE selects that span of text in the code window.
            Console.WriteLine("CodePane: " + _component.Name + " line " + startLine);
        }
    }
}
