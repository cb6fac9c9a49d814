/*
 * Runs the whole import from the menu. It checks the active project, asks for options and saves
 * them, then scans the folder, builds a plan and lets the user confirm the selection. Finally it
 * imports and shows the result. Each cancel point returns before the project is changed, and the
 * project object is disposed when Execute ends, even when an exception leaves it.
 */
using System;
using VBEForge.Core.Logging;
using VBEForge.Core.Settings;
using VBEForge.Core.Ui;
using VBEForge.Core.Vbe;
using VBEForge.Import.Import;
using VBEForge.Import.UI;

namespace VBEForge.Import.Commands;

/// <summary>
/// 「インポート」コマンドの処理。
/// 取り込み対象の選択は計画の確認で行います。
/// </summary>
public sealed class ImportCommand
{
    private readonly IVbeProjectProvider _projectProvider;
    private readonly ISettingsStore _settingsStore;
    private readonly ILogger _logger;

    public ImportCommand(
        IVbeProjectProvider projectProvider,
        ISettingsStore settingsStore,
        ILogger? logger = null)
    {
        _projectProvider = projectProvider ?? throw new ArgumentNullException(nameof(projectProvider));
        _settingsStore = settingsStore ?? throw new ArgumentNullException(nameof(settingsStore));
        _logger = logger ?? NullLogger.Instance;
    }

    /// <summary>コマンドを実行する。</summary>
    public void Execute()
    {
        _logger.Info("Importコマンドを開始します。");

        using var project = _projectProvider.GetActiveProject();

        _logger.Info($"取り込み先プロジェクト: {project.Name}");

        // A locked project is refused before any dialog appears.
        if (project.IsLocked)
        {
            throw VbeAccessException.ProjectLocked(project.Name);
        }

        var settings = _settingsStore.Load();

        ImportOptions? options;
        // The dialog starts from the remembered folder and document-module setting, and it is
        // disposed as soon as it returns.
        using (var dialog = new ImportOptionsDialog(project.Name, InitialDirectory(settings), settings.Import.IncludeDocumentModules))
        {
            options = dialog.Show();
        }

        if (options is null)
        {
            _logger.Info("インポートがキャンセルされました。");
            return; // キャンセル時は一切変更しない
        }

        // Settings are saved as soon as the options are accepted, so they are remembered even if
        // the scan finds nothing or the plan is cancelled later.
        settings.Import.LastSourceDirectory = options.SourceDirectory;
        settings.Import.IncludeDocumentModules = options.IncludeDocumentModules;
        _settingsStore.Save(settings);

        var files = new SourceFileScanner(_logger).Scan(options.SourceDirectory);
        // An empty folder ends the command with a message and no plan.
        if (files.Count == 0)
        {
            UserDialogs.ShowInfo(
                ImportProductInfo.ProductName,
                "取り込めるファイルがありません。\r\n\r\n.bas / .cls / .frm ファイルがあるフォルダを指定してください。\r\n\r\n" + options.SourceDirectory);
            return;
        }

        // Planning works on the components as they are now; the importer looks components up again
        // when it runs.
        var plan = ImportPlanner.CreatePlan(files, project.GetComponents(), options);

        // Confirm returns the plan narrowed to the user's choices, or null when the user cancels.
        var selected = ImportPlanDialog.Confirm(project.Name, options, plan);
        if (selected is null)
        {
            _logger.Info("計画の確認でキャンセルされました。");
            return; // キャンセル時は一切変更しない
        }

        // Skips are left out of both numbers: five candidates with three chosen logs 選択 3 件 / 候補 5
        // 件.
        _logger.Info($"取り込み対象を選択: 選択 {selected.AddCount + selected.ReplaceCount + selected.UpdateDocumentCount} 件 / " +
                     $"候補 {plan.AddCount + plan.ReplaceCount + plan.UpdateDocumentCount} 件");

        var result = new ProjectImporter(_logger).Import(project, selected, options.SourceDirectory);

        ImportResultPresenter.Show(result, AppPaths.LogDirectory);
    }

    /// <summary>
    /// Uses the last import folder if it still exists, otherwise the last export folder if that
    /// exists, otherwise null.
    /// </summary>
    private static string? InitialDirectory(VbeForgeSettings settings)
    {
        var last = settings.Import.LastSourceDirectory;
        if (!string.IsNullOrEmpty(last) && System.IO.Directory.Exists(last)) return last;

        // 直前がエクスポート先なら、それを書き戻して入れ直すことが多い
        var exported = settings.Export.LastOutputDirectory;
        return !string.IsNullOrEmpty(exported) && System.IO.Directory.Exists(exported) ? exported : null;
    }
}
