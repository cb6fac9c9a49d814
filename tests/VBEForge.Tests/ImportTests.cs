/*
 * Checks the import path. SourceFileScanner reads a folder, and ImportPlanner turns the files and
 * the project's components into a plan of Add, Replace and Skip items with reasons.
 * ProjectImporter applies the plan and counts added, replaced, updated-document and failed items.
 * Also covered are narrowing a plan to a selection, the plan dialog's default button, carrying on
 * past failed items, and the result message's failure list.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using VBEForge.Core.Vbe;
using VBEForge.Import.Import;
using VBEForge.Import.UI;
using VbeStandIn;
using Xunit;

namespace VBEForge.Tests
{
    public class ImportTests
    {
        [Fact]
        public void ImportAddsNewModulesReplacesUnderTheSameNameAndUpdatesDocumentCode()
        {
            VBE vbe = Fixture.Open(Fixture.Folder("Book2",
                ("Module1.bas", Fixture.Bas("Module1", "Sub Old()\r\nEnd Sub")),
                ("Sheet1.cls", Fixture.Cls("Sheet1", "", true))));
            string source = Fixture.Folder("src",
                ("Module1.bas", Fixture.Bas("Module1", "Sub New1()\r\nEnd Sub")),
                ("Class1.cls", Fixture.Cls("Class1", "Public Value As Long")),
                ("Sheet1.cls", Fixture.Cls("Sheet1", "Sub Sheet()\r\nEnd Sub", true)));

            ImportResult result;
            using (IVbeProject project = new VbeProjectProvider(vbe).GetActiveProject())
            {
                // The plan is built from the scanned files and the current components, then
                // applied to the same open project.
                ImportPlan plan = ImportPlanner.CreatePlan(new SourceFileScanner().Scan(source), project.GetComponents(), new ImportOptions(source));
                result = new ProjectImporter().Import(project, plan, source);
            }

            // Class1 is new, Module1 is replaced, Sheet1's code is updated in place, and nothing
            // fails.
            Assert.Equal((1, 1, 1, 0), (result.AddedCount, result.ReplacedCount, result.DocumentsUpdatedCount, result.FailedCount));
            // Module1 now comes after the newly added Class1, so a replaced module does not stay
            // in its old position.
            Assert.Equal(new[] { "Sheet1", "Class1", "Module1" }, Fixture.Names(vbe));
            VBComponents components = vbe.ActiveVBProject.VBComponents;
            // Type 100 is the VBE document type, so Sheet1 remains the same document rather than
            // becoming a new class.
            Assert.Equal(100, components.Item(1).Type);
            Assert.Equal("Sub Sheet()\r\nEnd Sub", components.Item(1).CodeModule.Lines(1, 2));
            Assert.Equal("Sub New1()\r\nEnd Sub", components.Item(3).CodeModule.Lines(1, 2));
        }

        /// <summary>
        /// frx defaults to true, meaning a companion .frx counts as present unless a test says
        /// otherwise.
        /// </summary>
        private static SourceFile Parse(string path, string content, bool frx = true) => SourceFileParser.Parse(path, content, frx);

        /// <summary>
        /// A project with one document module, Sheet1, and one class, Util.
        /// </summary>
        private static IVbeProject Project() => new VbeProjectProvider(Fixture.Open(Fixture.Folder("Book",
            ("Sheet1.cls", Fixture.Cls("Sheet1", "", true)),
            ("Util.cls", Fixture.Cls("Util", "Public X"))))).GetActiveProject();

        [Fact]
        public void PlannerSkipsWhatCannotBeImportedAndNotesAKindChange()
        {
            using (IVbeProject project = Project())
            {
                ImportPlan plan = ImportPlanner.CreatePlan(new[]
                {
                    Parse("a/Util.bas", Fixture.Bas("Util", "")),
                    Parse("b/Util2.cls", Fixture.Cls("Util", "")),
                    Parse("Form1.frm", Fixture.Frm("Form1", ""), frx: false),
                    Parse("Sheet9.cls", Fixture.Cls("Sheet9", "", true)),
                    Parse("Sheet1.bas", Fixture.Bas("Sheet1", "")),
                    Parse("New1.bas", Fixture.Bas("New1", "")),
                }, project.GetComponents(), new ImportOptions("src"));

                // Util.bas replaces the class with a kind change. Util2.cls declares the same
                // name, so it is skipped as a duplicate. Form1 lacks its .frx, Sheet9 has no
                // matching sheet, and Sheet1.bas clashes with the document Sheet1. New1 is added
                // without a reason.
                Assert.Equal(new[] { ImportAction.Replace, ImportAction.Skip, ImportAction.Skip, ImportAction.Skip, ImportAction.Skip, ImportAction.Add },
                    plan.Items.Select(item => item.Action).ToArray());
                Assert.Equal(new[]
                {
                    "種類が変わります（クラスモジュール → 標準モジュール）",
                    "同じモジュール名のファイルが他にもあります（Util.bas）",
                    ".frx ファイルが見つかりません",
                    "対応するシートまたはブックがありません",
                    "同名のシートまたはブックがあるため取り込めません",
                    null,
                }, plan.Items.Select(item => item.Reason));

                // Only the first item stays selected. The unselected Add becomes a Skip with
                // NotSelectedReason, while items already skipped keep their own reasons.
                ImportPlan selected = plan.WithSelection(new[] { plan.Items[0] });
                Assert.Equal((1, 0, 5), (selected.ReplaceCount, selected.AddCount, selected.SkipCount));
                Assert.Equal(ImportPlan.NotSelectedReason, selected.Items[5].Reason);
                Assert.Equal(plan.Items[2].Reason, selected.Items[2].Reason);
            }
        }

        [Fact]
        public void DocumentModulesSwitchedOffAreSkipped()
        {
            using (IVbeProject project = Project())
            {
                // With includeDocumentModules false, even a sheet that exists in the project is
                // skipped.
                ImportPlan plan = ImportPlanner.CreatePlan(new[] { Parse("Sheet1.cls", Fixture.Cls("Sheet1", "", true)) },
                    project.GetComponents(), new ImportOptions("src", includeDocumentModules: false));
                Assert.Equal("ドキュメントモジュールの取り込みが無効です", plan.Items.Single().Reason);
            }
        }

        [Fact]
        public void TheDefaultActionOfThePlanDialogRunsTheImport()
        {
            var plan = new ImportPlan(new[] { new ImportPlanItem(Parse("New1.bas", Fixture.Bas("New1", "")), ImportAction.Add) });
            // Confirm shows the dialog modally. The timer ticks on that dialog's message loop,
            // treats the last open form as the dialog and clicks its AcceptButton.
            var timer = new Timer { Interval = 200 };
            // Enter pressed anywhere but on a button clicks the form's AcceptButton.
            timer.Tick += delegate
            {
                timer.Stop();
                Application.OpenForms[Application.OpenForms.Count - 1].AcceptButton.PerformClick();
            };
            timer.Start();
            // The ?. operator turns a null result into a failed assertion instead of an exception.
            Assert.Equal(1, ImportPlanDialog.Confirm("Book", new ImportOptions("src"), plan)?.AddCount);
        }

        [Fact]
        public void AFailedItemKeepsTheOldModuleAndTheRestGoOn()
        {
            string source = Fixture.Folder("src", ("New1.bas", Fixture.Bas("New1", "Sub N()\r\nEnd Sub")));
            VBE vbe = Fixture.Open(Fixture.Folder("Book", ("Module1.bas", Fixture.Bas("Module1", "Sub Old()\r\nEnd Sub"))));
            // Missing.bas names Module1 but is not on disk, and Gone targets a module the project
            // does not have. Both fail, while New1 is added.
            var plan = new ImportPlan(new[]
            {
                new ImportPlanItem(Parse(Path.Combine(source, "Missing.bas"), Fixture.Bas("Module1", "")), ImportAction.Replace),
                new ImportPlanItem(Parse(Path.Combine(source, "Gone.bas"), Fixture.Bas("Gone", "")), ImportAction.Replace),
                new ImportPlanItem(Parse(Path.Combine(source, "New1.bas"), Fixture.Bas("New1", "")), ImportAction.Add),
            });

            ImportResult result;
            using (IVbeProject project = new VbeProjectProvider(vbe).GetActiveProject())
            {
                result = new ProjectImporter().Import(project, plan, source);
            }

            Assert.Equal((2, 1), (result.FailedCount, result.AddedCount));
            Assert.Equal("取り込めませんでした（詳細はログ）", result.Items[0].Message);
            // Module1 is still there, so the failed replacement did not remove the old module.
            Assert.Equal(new[] { "Module1", "New1" }, Fixture.Names(vbe));
        }

        [Fact]
        public void ResultMessageListsFailuresUpToTenAndNotes()
        {
            var result = new ImportResult("Book1", "/src");
            // Twelve failures exceed the ten that get listed, so the last two are summed up in one
            // line.
            for (int i = 1; i <= 12; i++)
            {
                result.Add(new ImportItemResult(new ImportPlanItem(Parse($"M{i}.bas", ""), ImportAction.Add), false, "壊れています"));
            }
            // A successful item that carries a message is shown as a note under the file's name.
            result.Add(new ImportItemResult(new ImportPlanItem(Parse("Util.bas", ""), ImportAction.Add), true, "「Util1」という名前で取り込まれました"));
            result.Add(new ImportItemResult(new ImportPlanItem(Parse("Skip.bas", ""), ImportAction.Skip, "理由"), false, "理由"));

            string message = ImportResultPresenter.BuildMessage(result, "/logs");
            Assert.Contains("失敗: 12", message);
            Assert.Contains("スキップ: 1", message);
            Assert.Contains("・M10.bas: 壊れています", message);
            // M11 and M12 are the two left out, counted as two others.
            Assert.DoesNotContain("・M11.bas", message);
            Assert.Contains("・ほか 2 件", message);
            Assert.Contains("※ Util.bas: 「Util1」という名前で取り込まれました", message);
            Assert.StartsWith("インポートが完了しましたが、", message);
        }
    }
}
