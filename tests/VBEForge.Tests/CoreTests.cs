/*
 * Covers core pieces without a real host. DocumentCodeExtractor strips form headers and the export
 * banner from document code. SourceFileParser recovers component names and recognises document
 * modules. JsonSettingsStore round-trips settings and falls back to defaults. VbeProjectProvider
 * reports a protected project, a failed component read and a missing project. FlakyVbe mimics the
 * VBE object chain by answering as VBE, project and components collection at once.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using VBEForge.Core.Settings;
using VBEForge.Core.Sources;
using VBEForge.Core.Vbe;
using VBEForge.Diff.Commands;
using VBEForge.Export.Commands;
using VBEForge.Import.Commands;
using VbeStandIn;
using Xunit;

namespace VBEForge.Tests
{
    public class CoreTests
    {
        [Fact]
        public void ExtractorDropsANestedFormHeaderAndTheExportBannerOnly()
        {
            // The form's designer block and attribute line are removed, and only the code after
            // them is left.
            Assert.Equal("Private Sub OkButton_Click()\r\nEnd Sub",
                DocumentCodeExtractor.Extract(Fixture.Frm("Form1", "Private Sub OkButton_Click()\r\nEnd Sub")));

            // The banner is recognised by its framed lines naming the export and the document
            // module. It is dropped together with the blank line after it.
            string banner = "' ====\r\n'  VBE Forge Export\r\n'  Document module: Sheet1\r\n' ====\r\n\r\nSub A()\r\nEnd Sub\r\n";
            Assert.Equal("Sub A()\r\nEnd Sub", DocumentCodeExtractor.Extract(banner));
            // A framed comment without that wording counts as ordinary code and comes back
            // unchanged.
            string comment = "' ====\r\n' Notes\r\n' ====\r\nSub A()\r\nEnd Sub";
            Assert.Equal(comment, DocumentCodeExtractor.Extract(comment));
        }

        [Fact]
        public void ParserTakesTheNameAndTellsDocumentModules()
        {
            Assert.Equal("Real", SourceFileParser.Parse("File.bas", Fixture.Bas("Real", ""), false).ComponentName);
            // The banner's document-module line names the component even when the file is called
            // something else.
            Assert.Equal("Sheet1", SourceFileParser.Parse("x.cls", "' ====\r\n' VBE Forge Export\r\n' Document module: Sheet1\r\n", false).ComponentName);
            // Without the framed banner, that same line is ignored and the name falls back to the
            // file name without its extension.
            Assert.Equal("x", SourceFileParser.Parse("x.cls", "' Document module: Sheet1\r\n", false).ComponentName);

            // A document module needs a .cls extension with VB_PredeclaredId and VB_Exposed both
            // True. Setting only PredeclaredId to True, or using .bas, fails the check.
            Assert.True(SourceFileParser.Parse("Sheet1.cls", Fixture.Cls("Sheet1", "", true), false).LooksLikeDocumentModule);
            Assert.False(SourceFileParser.Parse("Sheet1.cls", Fixture.Cls("Sheet1", "").Replace("VB_PredeclaredId = False", "VB_PredeclaredId = True"), false).LooksLikeDocumentModule);
            Assert.False(SourceFileParser.Parse("Sheet1.bas", Fixture.Cls("Sheet1", "", true), false).LooksLikeDocumentModule);
            // The false argument means no .frx was found, so a .frm is flagged as missing its
            // companion.
            Assert.True(SourceFileParser.Parse("Form1.frm", "", false).MissingCompanionFile);
            // A file with an unrecognised extension parses to null instead of a SourceFile.
            Assert.Null(SourceFileParser.Parse("notes.txt", "", false));
        }

        /// <summary>
        /// Each call gets a new temporary folder, so no two tests share a settings file.
        /// </summary>
        private static string SettingsPath() => Path.Combine(Fixture.Folder("settings"), "settings.json");

        [Fact]
        public void SettingsRoundTripAndKeepTheModeByName()
        {
            string path = SettingsPath();
            var settings = new VbeForgeSettings();
            settings.Export.OverwriteMode = OverwriteMode.AlwaysOverwrite;
            settings.Import.IncludeDocumentModules = false;
            settings.Diff.ViewMode = DiffSettings.ViewModeUnified;
            Assert.True(new JsonSettingsStore(null, path).Save(settings));

            VbeForgeSettings loaded = new JsonSettingsStore(null, path).Load();
            // The enum is written as its name, not its numeric value.
            Assert.Contains("\"OverwriteMode\":\"AlwaysOverwrite\"", File.ReadAllText(path));
            Assert.Equal((OverwriteMode.AlwaysOverwrite, false, "Unified"), (loaded.Export.OverwriteMode, loaded.Import.IncludeDocumentModules, loaded.Diff.ViewMode));
        }

        [Fact]
        public void CorruptOrPartialSettingsFallBackToDefaults()
        {
            string path = SettingsPath();
            File.WriteAllText(path, "{not json");
            // Unparseable JSON yields default settings, whose overwrite mode is Confirm.
            Assert.Equal(OverwriteMode.Confirm, new JsonSettingsStore(null, path).Load().Export.OverwriteMode);

            File.WriteAllText(path, "{\"Export\":{\"LastOutputDirectory\":\"out\"}}");
            VbeForgeSettings partial = new JsonSettingsStore(null, path).Load();
            // Keys that are present are read, and every absent key keeps its default.
            Assert.Equal(("out", OverwriteMode.Confirm, true, "SideBySide"),
                (partial.Export.LastOutputDirectory, partial.Export.OverwriteMode, partial.Import.IncludeDocumentModules, partial.Diff.ViewMode));
        }

        [Fact]
        public void ALockedProjectStopsEveryCommandBeforeAnyWindow()
        {
            VBE vbe = Fixture.Open(Fixture.Book1());
            // Protection 1 marks the project as locked.
            vbe.ActiveVBProject.Protection = 1;
            var provider = new VbeProjectProvider(vbe);
            var store = new JsonSettingsStore(null, SettingsPath());

            // Each command's Execute is called directly. The exception must come before any dialog
            // would open, so no UI setup is needed.
            foreach (Action command in new Action[] { new ExportCommand(provider, store).Execute, new ImportCommand(provider, store).Execute, new DiffCommand(provider, store).Execute })
            {
                // The message starts with the locked project's name, Book1.
                Assert.StartsWith("VBAプロジェクト「Book1」はパスワードで保護されています。", Assert.Throws<VbeAccessException>(command).Message);
            }
            // The project object also refuses to list its components.
            Assert.Throws<VbeAccessException>(() => provider.GetActiveProject().GetComponents());
        }

        /// <summary>The VBE, its active project and that project's components at once; reading the second component fails the first time.</summary>
        public sealed class FlakyVbe
        {
            private readonly VBComponents _components;
            /// <summary>
            /// Set on the first failure so that only one read of component 2 throws and a retry
            /// gets through.
            /// </summary>
            private bool _failed;

            public FlakyVbe(VBComponents components) => _components = components;

            /// <summary>
            /// Returning this makes vbe.ActiveVBProject.VBComponents resolve to this same object,
            /// whose Count and Item then act as the collection.
            /// </summary>
            public FlakyVbe ActiveVBProject => this;

            public FlakyVbe VBComponents => this;

            public int Count => _components.Count;

            public VBComponent Item(int index)
            {
                if (index == 2 && !_failed)
                {
                    _failed = true;
                    // A COMException here checks that the provider turns a host error into
                    // VbeAccessException.
                    throw new COMException("busy");
                }
                return _components.Item(index);
            }
        }

        [Fact]
        public void AFailedComponentReadLeavesNoPartListBehind()
        {
            var vbe = new FlakyVbe(Fixture.Open(Fixture.Book1()).ActiveVBProject.VBComponents);
            using (IVbeProject project = new VbeProjectProvider(vbe).GetActiveProject())
            {
                Assert.Throws<VbeAccessException>(() => project.GetComponents());
                // The retry reads all four Book1 components, so the failed attempt left no partial
                // list cached.
                Assert.Equal(4, project.GetComponents().Count);
            }
        }

        [Fact]
        public void NoOpenProjectIsReported()
        {
            var provider = new VbeProjectProvider(new VBE());
            // The expected text comes from the factory, which confirms that both entry points use
            // the same message.
            string message = VbeAccessException.NoActiveProject().Message;
            Assert.Equal(message, Assert.Throws<VbeAccessException>(() => provider.GetActiveProject()).Message);
            Assert.Equal(message, Assert.Throws<VbeAccessException>(() => provider.GetAllProjects()).Message);
        }
    }
}
