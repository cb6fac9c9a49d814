/*
 * Runs one export from start to finish: opens the active project, rejects a locked one, fills the
 * options dialog from the saved settings, and exports using an overwrite policy chosen from the
 * saved mode. Settings are written back only after a completed export, and the result summary is
 * shown last.
 */
using VBEForge.Core.Logging;
using VBEForge.Core.Settings;
using VBEForge.Core.Ui;
using VBEForge.Core.Vbe;
using VBEForge.Export.Export;
using VBEForge.Export.UI;
using System;

namespace VBEForge.Export.Commands
{
    // Export機能のエントリポイント。オプションダイアログを表示し、プロジェクトを書き出す。
    public sealed class ExportCommand
    {
        private readonly IVbeProjectProvider _projectProvider;
        private readonly ISettingsStore _settingsStore;
        private readonly ILogger _logger;

        public ExportCommand(IVbeProjectProvider projectProvider, ISettingsStore settingsStore, ILogger logger = null)
        {
            // The provider and settings store are required, but a missing logger falls back to
            // NullLogger, so later logging calls need no null checks.
            _projectProvider = projectProvider ?? throw new ArgumentNullException(nameof(projectProvider));
            _settingsStore = settingsStore ?? throw new ArgumentNullException(nameof(settingsStore));
            _logger = logger ?? NullLogger.Instance;
        }

        public void Execute()
        {
            _logger.Info("Exportコマンドを開始します。");

            // The project is disposed when Execute leaves this block, including on the
            // locked-project exception and on cancellation.
            using (var project = _projectProvider.GetActiveProject())
            {
                // An empty or null FileName is logged as unsaved instead of as a blank path.
                _logger.Info($"対象プロジェクト: {project.Name} ({(string.IsNullOrEmpty(project.FileName) ? "未保存" : project.FileName)})");

                if (project.IsLocked)
                {
                    throw VbeAccessException.ProjectLocked(project.Name);
                }

                var settings = _settingsStore.Load();

                ExportOptions options;
                using (var dialog = new ExportOptionsDialog(project.Name, settings.Export.LastOutputDirectory, settings.Export.SkipEmptyDocumentModules))
                {
                    options = dialog.Show();
                }

                // A null result from the dialog means the user cancelled, so nothing is exported
                // and the settings stay unchanged.
                if (options == null)
                {
                    _logger.Info("エクスポートがキャンセルされました。");
                    return;
                }

                var decider = CreateOverwriteDecider(settings.Export.OverwriteMode);
                var exporter = new ProjectExporter(new ComponentExporter(_logger), _logger);

                // Export runs before the settings are saved, so an exception here leaves the
                // previously stored directory and skip flag in place.
                var result = exporter.Export(project, options, decider);

                // Exportオプションは次回以降も使えるよう保存する。
                settings.Export.LastOutputDirectory = options.OutputDirectory;
                settings.Export.SkipEmptyDocumentModules = options.SkipEmptyDocumentModules;
                _settingsStore.Save(settings);

                ExportResultPresenter.Show(result, AppPaths.LogDirectory);
            }
        }

        /// <summary>
        /// AlwaysOverwrite and Skip give a decider that returns the same choice for every file. Any
        /// other value, including one not listed here, falls back to asking through a dialog.
        /// </summary>
        private static IOverwriteDecider CreateOverwriteDecider(OverwriteMode mode)
        {
            switch (mode)
            {
                case OverwriteMode.AlwaysOverwrite:
                    return new FixedOverwriteDecider(OverwriteChoice.Overwrite);
                case OverwriteMode.Skip:
                    return new FixedOverwriteDecider(OverwriteChoice.Skip);
                default:
                    return new OverwritePromptDialog();
            }
        }
    }
}
