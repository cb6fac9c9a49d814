/*
 * Tests diffing end to end and in parts. DiffRunner compares the active project with a folder or
 * another open project, jumps to a module line, and rejects missing or empty targets. LineDiff
 * finds a shortest edit, gives up past its budget and follows its comparison options. The unified
 * and side-by-side outputs are rendered, ModuleMatcher handles duplicates and kind changes, and
 * ProjectTargets filters which open projects can be compared.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VBEForge.Core.Common;
using VBEForge.Core.Vbe;
using VBEForge.Diff.Diff;
using VbeStandIn;
using Xunit;

namespace VBEForge.Tests
{
    public class DiffTests
    {
        [Fact]
        public void DiffWithAFolderAndWithAnotherProjectGivesStatusesAndJumpsToTheModule()
        {
            string book1 = Fixture.Folder("Book1",
                ("Module1.bas", Fixture.Bas("Module1", "Sub A()\r\n    x = 1\r\nEnd Sub")),
                ("Class1.cls", Fixture.Cls("Class1", "Public Value As Long")),
                ("Sheet1.cls", Fixture.Cls("Sheet1", "Sub S()\r\nEnd Sub", true)));
            string book2 = Fixture.Folder("Book2",
                ("Module1.bas", Fixture.Bas("Module1", "Sub A()\r\n    x = 2\r\nEnd Sub")),
                ("Other.bas", Fixture.Bas("Other", "Sub O()\r\nEnd Sub")),
                ("Sheet1.cls", Fixture.Cls("Sheet1", "Sub S()\r\nEnd Sub", true)));
            // Class1 exists only in book1 and Other only in book2. The expected LeftOnly and
            // RightOnly statuses therefore put book1 on the left.
            var runner = new DiffRunner(new VbeProjectProvider(Fixture.Open(book1, book2)));

            // Items are listed by name. Module1 differs in one line and Sheet1 matches exactly.
            var expected = new[] { "Class1 LeftOnly", "Module1 Modified", "Other RightOnly", "Sheet1 Same" };
            // The folder form and the open-project form of the request must give the same
            // statuses.
            foreach (DiffRequest request in new[] { DiffRequest.ForFolder(book2, new DiffOptions()), DiffRequest.ForProject(book2, new DiffOptions()) })
            {
                Assert.Equal(expected, runner.Run(request).Items.Select(item => item.Name + " " + item.Status).ToArray());
            }

            // ShowLine's effect is only visible as console output. Console.Out is swapped here and
            // restored in finally so other tests keep the real console.
            TextWriter console = Console.Out;
            var printed = new StringWriter();
            Console.SetOut(printed);
            try
            {
                // Module names match regardless of case. Only this call prints, because no module
                // is found for the missing name.
                Assert.True(runner.ShowLine("module1", 2));
                Assert.False(runner.ShowLine("Missing", 1));
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Equal("CodePane: Module1 line 2", printed.ToString().Trim());
        }

        [Fact]
        public void MissingOrEmptyTargetsAreReported()
        {
            var runner = new DiffRunner(new VbeProjectProvider(Fixture.Open(Fixture.Book1())));
            string empty = Fixture.Folder("empty");
            // A folder that does not exist, a folder with no sources and a path that is not an
            // open project each throw VbeForgeException.
            Assert.Throws<VbeForgeException>(() => runner.Run(DiffRequest.ForFolder(Path.Combine(empty, "none"), new DiffOptions())));
            Assert.Throws<VbeForgeException>(() => runner.Run(DiffRequest.ForFolder(empty, new DiffOptions())));
            Assert.Throws<VbeForgeException>(() => runner.Run(DiffRequest.ForProject(empty, new DiffOptions())));
        }

        /// <summary>
        /// Numbers the lines from 1, as a code module does.
        /// </summary>
        private static List<CodeLine> Lines(params string[] texts) => texts.Select((text, index) => new CodeLine(index + 1, text)).ToList();

        /// <summary>
        /// Reduces each line to the first letter of its kind (U, D or I), so a whole diff can be
        /// compared as one string.
        /// </summary>
        private static string Kinds(IEnumerable<DiffLine> lines) => string.Concat(lines.Select(line => line.Kind.ToString()[0]));

        [Fact]
        public void LineDiffFindsTheShortestEdit()
        {
            // b becomes x and y is inserted before e. Traced line by line, a U, b D, x I, c U, d
            // U, y I, e U gives UDIUUIU.
            IReadOnlyList<DiffLine> lines = LineDiff.Compute(Lines("a", "b", "c", "d", "e"), Lines("a", "x", "c", "d", "y", "e"), new DiffOptions());
            Assert.Equal("UDIUUIU", Kinds(lines));
        }

        [Fact]
        public void PastTheEditBudgetEveryLineIsDeletedThenInserted()
        {
            // k starts the left side and ends the right, with 1001 unrelated lines around it on
            // each side. Keeping k costs 2002 edits, yet the expected result deletes all 1002 left
            // lines and inserts all 1002 right lines.
            List<CodeLine> left = Lines(new[] { "k" }.Concat(Enumerable.Range(1, 1001).Select(i => "L" + i)).ToArray());
            List<CodeLine> right = Lines(Enumerable.Range(1, 1001).Select(i => "R" + i).Concat(new[] { "k" }).ToArray());
            IReadOnlyList<DiffLine> lines = LineDiff.Compute(left, right, new DiffOptions());
            Assert.Equal(new string('D', 1002) + new string('I', 1002), Kinds(lines));
        }

        [Fact]
        public void CaseAndTrailingWhitespaceAreIgnoredOnlyWhenAsked()
        {
            // The left line has two trailing spaces and different case. The default options ignore
            // both, and turning off either option makes the lines differ.
            List<CodeLine> left = Lines("Dim i As Long  ");
            List<CodeLine> right = Lines("DIM I AS LONG");
            Assert.Equal("U", Kinds(LineDiff.Compute(left, right, new DiffOptions())));
            Assert.Equal("DI", Kinds(LineDiff.Compute(left, right, new DiffOptions(ignoreTrailingWhitespace: false))));
            Assert.Equal("DI", Kinds(LineDiff.Compute(left, right, new DiffOptions(ignoreCase: false))));
        }

        private static SourceModule Module(string name, string code, VbeComponentType kind = VbeComponentType.StandardModule, string origin = null) =>
            new SourceModule(name, kind, code, origin);

        [Fact]
        public void UnifiedTextHasHunksAndDevNullForAMissingSide()
        {
            string[] numbers = Enumerable.Range(1, 20).Select(i => "L" + i).ToArray();
            string changed = string.Join("\r\n", numbers.Select(line => line == "L2" ? "X2" : line == "L18" ? "Y18" : line));
            DiffResult result = ModuleMatcher.Compare("Book1", new[] { Module("Mod", string.Join("\r\n", numbers)), Module("Same", "a") },
                "out", new[] { Module("Mod", changed), Module("New", "x\r\ny"), Module("Same", "a") }, new DiffOptions());

            Assert.Equal(
                "--- a/Mod\r\n+++ b/Mod\r\n" +
                "@@ -1,5 +1,5 @@\r\n L1\r\n-L2\r\n+X2\r\n L3\r\n L4\r\n L5\r\n" +
                "@@ -15,6 +15,6 @@\r\n L15\r\n L16\r\n L17\r\n-L18\r\n+Y18\r\n L19\r\n L20\r\n" +
                "--- /dev/null\r\n+++ b/New\r\n@@ -0,0 +1,2 @@\r\n+x\r\n+y\r\n",
                UnifiedDiffWriter.WriteAll(result));
        }

        [Fact]
        public void SideBySidePairsDeletionsWithInsertions()
        {
            IReadOnlyList<DiffLine> lines = LineDiff.Compute(Lines("a", "b", "c", "d"), Lines("a", "x", "d"), new DiffOptions());
            // A missing side prints as empty text, so a row with nothing on the right reads
            // c||True.
            IEnumerable<string> rows = SideBySideLayout.Build(lines).Select(row => $"{row.Left?.Text}|{row.Right?.Text}|{row.IsChange}");
            // b and x share a row. The leftover deletion c gets a row of its own with no right
            // side.
            Assert.Equal(new[] { "a|a|False", "b|x|True", "c||True", "d|d|False" }, rows.ToArray());
        }

        [Fact]
        public void DuplicatesAreExcludedAndKindMismatchesShown()
        {
            // Util appears twice on the right, under names that differ only in case, while the
            // left has it as a class.
            DiffResult result = ModuleMatcher.Compare("Book1", new[] { Module("Util", "x", VbeComponentType.ClassModule) },
                "out", new[] { Module("Util", "x", origin: "Util.bas"), Module("UTIL", "y", origin: "UTIL.cls") }, new DiffOptions());

            // The first duplicate is kept and, being a .bas against a class, is a kind mismatch
            // with no reason text. The second is excluded with a reason naming Util.bas.
            Assert.Equal(new[] { "Util KindMismatch ", "UTIL Excluded Util.bas と名前が重複するため比較しません" },
                result.Items.Select(item => $"{item.Name} {item.Status} {item.Reason}").ToArray());
        }

        [Fact]
        public void TargetsLeaveOutLockedUnsavedAndTheActiveProject()
        {
            string active = Fixture.Folder("Book1");
            // Book2 is opened twice. Book0 is then locked and Book3 is added with an empty file
            // name, making it an unsaved project.
            VBE vbe = Fixture.Open(active, Fixture.Folder("Book2"), Fixture.Folder("Book2"), Fixture.Folder("Book0"));
            vbe.VBProjects.Item(4).Protection = 1;
            vbe.VBProjects.List.Add(new VBProject("Book3", string.Empty));

            IReadOnlyList<IVbeProject> projects = new VbeProjectProvider(vbe).GetAllProjects();
            // Both Book2 copies remain, sorted by path without regard to case. The locked, unsaved
            // and active projects are all dropped.
            IEnumerable<string> expected = new[] { vbe.VBProjects.Item(2).FileName, vbe.VBProjects.Item(3).FileName }.OrderBy(path => path, StringComparer.OrdinalIgnoreCase);
            Assert.Equal(expected.ToArray(), ProjectTargets.List(projects, active).Select(target => target.FilePath).ToArray());
        }
    }
}
