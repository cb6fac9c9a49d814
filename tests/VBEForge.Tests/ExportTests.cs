/*
 * Exercises export to a folder. ProjectExporter runs ComponentExporter for each component and asks
 * an IOverwriteDecider only when a target file already exists, honouring Skip, SkipAll,
 * OverwriteAll and Cancel. Also checked are skipping empty document modules, the banner file
 * written when a document module's own Export throws, and the presenter's summary texts.
 * ScriptedDecider replays queued answers and records who was asked. UnexportableDocument always
 * fails its Export.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using VBEForge.Core.Settings;
using VBEForge.Core.Ui;
using VBEForge.Core.Vbe;
using VBEForge.Export.Export;
using VBEForge.Export.UI;
using VBEForge.Import.Import;
using Xunit;

namespace VBEForge.Tests
{
    public class ExportTests
    {
        /// <summary>
        /// Opens the book in a fresh VBE, exports its active project and disposes that project
        /// before the result is returned.
        /// </summary>
        private static ExportResult Export(string book, string output, IOverwriteDecider decider, bool skipEmpty = false)
        {
            using (IVbeProject project = new VbeProjectProvider(Fixture.Open(book)).GetActiveProject())
            {
                return new ProjectExporter(new ComponentExporter()).Export(project, new ExportOptions(output, skipEmpty), decider);
            }
        }

        [Fact]
        public void ExportWritesEveryComponentInTheVbeShape()
        {
            string output = Fixture.Folder("out");
            ExportResult result = Export(Fixture.Book1(), output, new FixedOverwriteDecider(OverwriteChoice.Overwrite));

            // Four components give five files, because the UserForm also writes its .frx.
            Assert.Equal(4, result.SucceededCount);
            Assert.Equal(new[] { "Class1.cls", "Module1.bas", "Sheet1.cls", "UserForm1.frm", "UserForm1.frx" },
                Directory.GetFiles(output).Select(Path.GetFileName).OrderBy(name => name, StringComparer.Ordinal));
            // The sheet module keeps its VB_Exposed attribute.
            Assert.Contains("Attribute VB_Exposed = True", File.ReadAllText(Path.Combine(output, "Sheet1.cls")));
        }

        [Fact]
        public void SkipAndSkipAllKeepExistingFilesAndStopAsking()
        {
            string book = Fixture.Book1();
            string output = Fixture.Folder("out");
            // A first export fills the folder, so every component in the next run meets an
            // existing file.
            Export(book, output, new FixedOverwriteDecider(OverwriteChoice.Overwrite));
            File.WriteAllText(Path.Combine(output, "Class1.cls"), "kept");

            // The answers are: skip Class1, overwrite Module1, then SkipAll at Sheet1. After
            // SkipAll, UserForm1 is skipped without being asked, which gives 1 succeeded and 3
            // skipped.
            var decider = new ScriptedDecider(OverwriteChoice.Skip, OverwriteChoice.Overwrite, OverwriteChoice.SkipAll);
            ExportResult result = Export(book, output, decider);

            Assert.Equal(new[] { "Class1", "Module1", "Sheet1" }, decider.Asked);
            Assert.Equal((1, 3), (result.SucceededCount, result.SkippedCount));
            // The skipped file keeps its edited contents.
            Assert.Equal("kept", File.ReadAllText(Path.Combine(output, "Class1.cls")));
        }

        [Fact]
        public void OverwriteAllAsksOnceAndCancelStopsAtOnce()
        {
            string book = Fixture.Book1();
            string output = Fixture.Folder("out");
            Export(book, output, new FixedOverwriteDecider(OverwriteChoice.Overwrite));

            var all = new ScriptedDecider(OverwriteChoice.OverwriteAll);
            // One OverwriteAll answer covers all four components.
            Assert.Equal(4, Export(book, output, all).SucceededCount);
            Assert.Single(all.Asked);

            ExportResult cancelled = Export(book, output, new ScriptedDecider(OverwriteChoice.Overwrite, OverwriteChoice.Cancel));
            Assert.True(cancelled.WasCancelled);
            // The first component is overwritten and the second answer cancels. Only the
            // overwritten component produces a result item.
            Assert.Single(cancelled.Items);
        }

        [Fact]
        public void AUserFormsFrxAloneIsAConflict()
        {
            // Only the .frx exists, yet UserForm1 is still asked about. Either file of the pair
            // therefore counts as an existing target.
            string output = Fixture.Folder("out", ("UserForm1.frx", "old"));
            var decider = new ScriptedDecider(OverwriteChoice.Skip);
            Export(Fixture.Book1(), output, decider);
            Assert.Equal(new[] { "UserForm1" }, decider.Asked);
        }

        [Fact]
        public void EmptyDocumentModulesAreSkippedWhenAsked()
        {
            // Sheet1 has no code, while Sheet2 has a procedure.
            string book = Fixture.Folder("Book", ("Sheet1.cls", Fixture.Cls("Sheet1", "", true)), ("Sheet2.cls", Fixture.Cls("Sheet2", "Sub A()\r\nEnd Sub", true)));
            string output = Fixture.Folder("out");
            ExportResult result = Export(book, output, new FixedOverwriteDecider(OverwriteChoice.Overwrite), skipEmpty: true);

            Assert.Equal(ExportItemStatus.SkippedEmpty, result.Items.Single(item => item.ComponentName == "Sheet1").Status);
            // With skipEmpty set, Sheet1 is marked SkippedEmpty and no file is written for it.
            Assert.Equal(new[] { "Sheet2.cls" }, Directory.GetFiles(output).Select(Path.GetFileName));
        }

        [Fact]
        public void ADocumentModuleTheVbeCannotExportIsWrittenWithTheBannerThatImportReads()
        {
            string path = Path.Combine(Fixture.Folder("out"), "ThisWorkbook.cls");
            // This component's Export throws, so the file that appears must be one the exporter
            // writes itself from GetSourceCode.
            new ComponentExporter().Export(new UnexportableDocument(), path);

            // Parsing the written file back shows that the banner carries the component name and
            // the document flag that import relies on. It also shows that extraction recovers
            // exactly the code.
            SourceFile file = SourceFileParser.Parse(path, File.ReadAllText(path), false);
            Assert.Equal("ThisWorkbook", file.ComponentName);
            Assert.True(file.LooksLikeDocumentModule);
            Assert.Equal(UnexportableDocument.Code, DocumentCodeExtractor.Extract(file.Content));
        }

        [Fact]
        public void ResultMessagesTellSuccessFailureAndCancel()
        {
            // The success text counts succeeded items by component type and in total, and counts
            // Skipped and SkippedEmpty separately.
            var result = new ExportResult("Book1", "/out");
            result.Add(new ExportItemResult("Module1", VbeComponentType.StandardModule, ExportItemStatus.Succeeded, "/out/Module1.bas"));
            result.Add(new ExportItemResult("Class1", VbeComponentType.ClassModule, ExportItemStatus.Skipped, "/out/Class1.cls"));
            result.Add(new ExportItemResult("Sheet1", VbeComponentType.Document, ExportItemStatus.SkippedEmpty, "/out/Sheet1.cls"));
            string success = ExportResultPresenter.BuildSuccessMessage(result);
            Assert.Contains("標準モジュール: 1", success);
            Assert.Contains("合計: 1", success);
            Assert.Contains("スキップ: 1", success);
            Assert.Contains("空のため除外: 1", success);

            // A failed item makes the partial-failure text count one failure and end with the log
            // folder.
            result.Add(new ExportItemResult("UserForm1", VbeComponentType.UserForm, ExportItemStatus.Failed, "/out/UserForm1.frm", new IOException()));
            string failure = ExportResultPresenter.BuildPartialFailureMessage(result, "/logs");
            Assert.Contains("失敗: 1", failure);
            Assert.EndsWith("/logs", failure);

            // The cancel text ends with the number of files written before stopping; only Module1
            // succeeded.
            Assert.EndsWith("中止までに出力したファイル: 1", ExportResultPresenter.BuildCancelledMessage(result));
        }

        private sealed class ScriptedDecider : IOverwriteDecider
        {
            /// <summary>
            /// One answer is used per question. An unexpected extra question empties the queue,
            /// Dequeue throws, and the test fails.
            /// </summary>
            private readonly Queue<OverwriteChoice> _answers;

            internal ScriptedDecider(params OverwriteChoice[] answers)
            {
                _answers = new Queue<OverwriteChoice>(answers);
            }

            /// <summary>
            /// Records component names in the order the questions were asked.
            /// </summary>
            internal List<string> Asked { get; } = new List<string>();

            public OverwriteChoice Decide(string filePath, string componentName)
            {
                Asked.Add(componentName);
                return _answers.Dequeue();
            }
        }

        private sealed class UnexportableDocument : IVbeComponent
        {
            internal const string Code = "Private Sub Workbook_Open()\r\nEnd Sub";
            public string Name => "ThisWorkbook";
            public VbeComponentType ComponentType => VbeComponentType.Document;
            /// <summary>
            /// Two lines, matching Code.
            /// </summary>
            public int LineCount => 2;
            public void Export(string filePath) => throw new COMException("Export failed");
            public string GetSourceCode() => Code;
            public void ReplaceCode(string code) => throw new NotSupportedException();
            public void ShowCodeLine(int lineNumber) => throw new NotSupportedException();
            public void Dispose() { }
        }
    }
}
