/*
 * Runs one diff session from start to finish. It reads the active project's display name and file
 * name, lists other saved, unlocked open projects as targets, asks for options and saves them. It
 * then compares through DiffRunner, shows the result list and stores the view state that list
 * leaves behind. Settings are saved before the comparison, so chosen options are kept even if it
 * throws, and again after the list closes.
 */
using System.Collections.Generic;
using VBEForge.Core.Logging;
using VBEForge.Core.Settings;
using VBEForge.Core.Ui;
using VBEForge.Core.Vbe;
using VBEForge.Diff.Diff;
using VBEForge.Diff.UI;

namespace VBEForge.Diff.Commands
{
    /// <summary>
    /// Diffコマンドです。比較の条件を聞くダイアログ、比較の実行、一覧画面を順に進めます。
    /// 一覧画面は画面にしか持たない状態（差分だけの表示・表示方法）を返すので、
    /// ここで設定へ書いて次回の開始時の状態に出します。
    /// </summary>
    public sealed class DiffCommand
    {
        private readonly IVbeProjectProvider _projectProvider;
        private readonly ISettingsStore _settingsStore;
        private readonly ILogger _logger;

        public DiffCommand(IVbeProjectProvider projectProvider, ISettingsStore settingsStore, ILogger logger = null)
        {
            _projectProvider = projectProvider ?? throw new System.ArgumentNullException("projectProvider");
            _settingsStore = settingsStore ?? throw new System.ArgumentNullException("settingsStore");
            _logger = logger ?? NullLogger.Instance;
        }

        public void Execute()
        {
            _logger.Info("Diffコマンドを開始します。");

            string activeName;
            string activeFileName;
            // Only the name and file name leave this block; the active project is disposed before
            // any dialog opens.
            using (IVbeProject active = _projectProvider.GetActiveProject())
            {
                _logger.Info("比較元プロジェクト: " + active.Name);
                // A locked active project throws here, before settings are loaded or any dialog
                // appears.
                if (active.IsLocked) throw VbeAccessException.ProjectLocked(active.Name);
                activeName = ProjectDiffSource.DisplayNameOf(active);
                activeFileName = active.FileName;
            }

            VbeForgeSettings settings = _settingsStore.Load();
            IReadOnlyList<ProjectTarget> targets = ListTargets(activeFileName);
            DiffRequest request = DiffOptionsDialog.Show(activeName, InitialDirectory(settings), targets, settings.Diff);
            // Null means the dialog was cancelled; nothing is remembered or saved then.
            if (request == null)
            {
                _logger.Info("比較がキャンセルされました。");
                return;
            }
            Remember(settings.Diff, request);
            _settingsStore.Save(settings);

            var runner = new DiffRunner(_projectProvider, _logger);
            DiffResult result = runner.Run(request);

            // Any stored ViewMode other than the unified value, including an unknown one, starts
            // in side-by-side view.
            var initial = new DiffViewState(settings.Diff.ShowDifferencesOnly, settings.Diff.ViewMode != DiffSettings.ViewModeUnified);
            DiffJump jump = DiffListDialog.Show(result, initial, _logger);
            // The list dialog received this same DiffViewState object, and whatever values it
            // holds after the dialog closes become the start state for next time.
            settings.Diff.ShowDifferencesOnly = initial.ShowDifferencesOnly;
            settings.Diff.ViewMode = initial.SideBySide ? DiffSettings.ViewModeSideBySide : DiffSettings.ViewModeUnified;
            _settingsStore.Save(settings);

            // A null jump means no line was chosen; ShowLine returning false brings up a warning
            // instead.
            if (jump != null && !runner.ShowLine(jump.ModuleName, jump.LineNumber))
            {
                UserDialogs.ShowWarning(DiffProductInfo.ProductName, "モジュールが見つからないため開けませんでした。");
            }
        }

        private IReadOnlyList<ProjectTarget> ListTargets(string activeFileName)
        {
            // Every project from GetAllProjects is disposed in the finally block, even if listing
            // throws; the targets keep only file path strings, so they never refer to a disposed
            // project.
            IReadOnlyList<IVbeProject> projects = _projectProvider.GetAllProjects();
            try { return ProjectTargets.List(projects, activeFileName); }
            finally
            {
                foreach (IVbeProject project in projects) project.Dispose();
            }
        }

        internal static void Remember(DiffSettings settings, DiffRequest request)
        {
            // Only the path field of the chosen kind is overwritten, so the remembered folder
            // survives a project comparison and the remembered project path survives a folder one.
            if (request.TargetKind == DiffTargetKind.Folder)
            {
                settings.LastTargetKind = DiffSettings.TargetKindFolder;
                settings.LastTargetDirectory = request.TargetPath;
            }
            else
            {
                settings.LastTargetKind = DiffSettings.TargetKindProject;
                settings.LastTargetProjectPath = request.TargetPath;
            }
            settings.IgnoreTrailingWhitespace = request.Options.IgnoreTrailingWhitespace;
            settings.IgnoreCase = request.Options.IgnoreCase;
        }

        /// <summary>
        /// フォルダ選択の最初に出す場所です。前回の比較先（なければ前回の書き出し先）が
        /// 残っていればそこから始めます。
        /// </summary>
        internal static string InitialDirectory(VbeForgeSettings settings)
        {
            // Fallback order is an existing remembered target folder, then an existing last export
            // folder, else null; a folder deleted since last time is skipped.
            string remembered = settings.Diff.LastTargetDirectory;
            if (!string.IsNullOrEmpty(remembered) && System.IO.Directory.Exists(remembered)) return remembered;
            string output = settings.Export.LastOutputDirectory;
            return string.IsNullOrEmpty(output) || !System.IO.Directory.Exists(output) ? null : output;
        }
    }
}
