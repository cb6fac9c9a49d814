/*
 * Compares the active VBE project (left) with a folder or another open project (right) module by
 * module. DiffRunner reads the left modules inside a using block, loads the right side, and passes
 * both lists with the request's options to ModuleMatcher.Compare. It then logs the count for each
 * status. DiffResult keeps the module results and answers per-status counts. ShowLine reopens the
 * active project to jump to a line in one of its modules.
 */
using System.Collections.Generic;
using System.Linq;
using VBEForge.Core.Logging;

namespace VBEForge.Diff.Diff
{
    /// <summary>比較結果。</summary>
    public sealed class DiffResult
    {
        public DiffResult(string leftName, string rightName, IReadOnlyList<ModuleComparison> items)
        {
            LeftName = leftName;
            RightName = rightName;
            Items = items;
        }

        /// <summary>現在のプロジェクト名。</summary>
        public string LeftName { get; }

        /// <summary>比較相手の名前（フォルダ名またはプロジェクト名）。</summary>
        public string RightName { get; }

        public IReadOnlyList<ModuleComparison> Items { get; }

        /// <summary>
        /// True for an empty Items list, because All holds vacuously.
        /// </summary>
        public bool AllSame => Items.All(item => !item.HasDifference);

        public int Count(ModuleStatus status) => Items.Count(item => item.Status == status);
    }

    /// <summary>比較の実行。</summary>
    public sealed class DiffRunner
    {
        private readonly Core.Vbe.IVbeProjectProvider _projectProvider;
        private readonly VBEForge.Core.Logging.ILogger _logger;

        public DiffRunner(Core.Vbe.IVbeProjectProvider projectProvider, VBEForge.Core.Logging.ILogger? logger = null)
        {
            _projectProvider = projectProvider ?? throw new System.ArgumentNullException(nameof(projectProvider));
            _logger = logger ?? VBEForge.Core.Logging.NullLogger.Instance;
        }

        /// <exception cref="Core.Common.VbeForgeException">比較相手が見つからない、読み込みに失敗した、比較できるものが無い場合。</exception>
        public DiffResult Run(DiffRequest request)
        {
            if (request == null) throw new System.ArgumentNullException(nameof(request));

            string leftName;
            IReadOnlyList<SourceModule> left;
            // The active project is disposed as soon as its modules are loaded; only the name and
            // the list returned by LoadModules outlive the block.
            using (Core.Vbe.IVbeProject activeProject = _projectProvider.GetActiveProject())
            {
                var currentSource = new ProjectDiffSource(activeProject);
                leftName = currentSource.DisplayName;
                left = currentSource.LoadModules();
            }

            (string rightName, IReadOnlyList<SourceModule> right) = request.TargetKind == DiffTargetKind.Folder
                ? LoadFolder(request.TargetPath)
                : LoadProject(request.TargetPath);

            _logger.Info($"比較: {leftName} ({left.Count} 件) ↔ {rightName} ({right.Count} 件)");
            // Argument order matters: the current project is always the left side, and the chosen
            // target is the right side.
            DiffResult result = ModuleMatcher.Compare(leftName, left, rightName, right, request.Options);
            _logger.Info(
                $"比較結果: 同一 {result.Count(ModuleStatus.Same)} / 変更 {result.Count(ModuleStatus.Modified)} / " +
                $"種別違い {result.Count(ModuleStatus.KindMismatch)} / 現在のみ {result.Count(ModuleStatus.LeftOnly)} / " +
                $"相手のみ {result.Count(ModuleStatus.RightOnly)} / 比較しない {result.Count(ModuleStatus.Excluded)}");
            return result;
        }

        /// <summary>差分行を VBE の編集ウィンドウで開く。モジュールが無ければ <c>false</c>。</summary>
        public bool ShowLine(string moduleName, int lineNumber)
        {
            using (Core.Vbe.IVbeProject activeProject = _projectProvider.GetActiveProject())
            {
                // The module name is matched case-insensitively, and the first match wins.
                Core.Vbe.IVbeComponent? target = System.Linq.Enumerable.FirstOrDefault(
                    activeProject.GetComponents(),
                    component => string.Equals(component.Name, moduleName, System.StringComparison.OrdinalIgnoreCase));
                // A missing module is only logged and reported as false; no exception is thrown.
                if (target == null)
                {
                    _logger.Info("ジャンプ先のモジュールが見つかりません: " + moduleName);
                    return false;
                }

                target.ShowCodeLine(lineNumber);
                return true;
            }
        }

        private (string Name, IReadOnlyList<SourceModule> Modules) LoadFolder(string directory)
        {
            // The missing-folder check comes before scanning. The empty-result check below means
            // Run never compares against a folder with no usable files.
            if (!System.IO.Directory.Exists(directory))
            {
                throw new Core.Common.VbeForgeException("指定したフォルダが見つかりません。\r\n\r\n" + directory);
            }

            var source = new FolderDiffSource(directory, _logger);
            IReadOnlyList<SourceModule> modules = source.LoadModules();
            if (modules.Count == 0)
            {
                throw new Core.Common.VbeForgeException("比較できるファイル（.bas / .cls / .frm）がありません。\r\n\r\n" + directory);
            }
            return (source.DisplayName, modules);
        }

        private (string Name, IReadOnlyList<SourceModule> Modules) LoadProject(string filePath)
        {
            // Every project from the provider is disposed in the finally block, including the
            // target and on the not-found path. The tuple on the return line is built, with
            // LoadModules already called, before that disposal runs.
            IReadOnlyList<Core.Vbe.IVbeProject> projects = _projectProvider.GetAllProjects();
            try
            {
                Core.Vbe.IVbeProject? target = ProjectTargets.Find(projects, filePath);
                if (target == null)
                {
                    throw new Core.Common.VbeForgeException("比較相手のプロジェクトが見つかりません。\r\n\r\nブックが閉じられていないか確認してください。\r\n\r\n" + filePath);
                }

                var source = new ProjectDiffSource(target);
                return (source.DisplayName, source.LoadModules());
            }
            finally
            {
                foreach (Core.Vbe.IVbeProject project in projects) project.Dispose();
            }
        }
    }
}
