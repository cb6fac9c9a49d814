/*
 * Drives one export run over every component of a project. Each component goes through a fixed
 * sequence. Unsupported types are dropped with only a debug log. Empty document modules are
 * recorded as SkippedEmpty when the option asks for it. An existing target file triggers an
 * overwrite decision, and whatever remains is handed to the IComponentExporter. Two local flags
 * remember OverwriteAll and SkipAll answers, so the decider is not asked again for the rest of the
 * run. Every outcome is added to an ExportResult, which is returned even when the run is
 * cancelled.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using VBEForge.Core.Export;
using VBEForge.Core.Logging;
using VBEForge.Core.Ui;
using VBEForge.Core.Vbe;

namespace VBEForge.Export.Export
{
    /// <summary>
    /// VBEForge.Export の制御部（UIには依存しません）。上書き確認は
    /// <see cref="IOverwriteDecider"/> として注入し、ダイアログを介さずに検証できるようにしている。
    /// </summary>
    public sealed class ProjectExporter
    {
        private readonly IComponentExporter _exporter;
        private readonly ILogger _logger;

        public ProjectExporter(IComponentExporter exporter, ILogger logger = null)
        {
            // The exporter is mandatory, while a null logger is replaced by NullLogger.Instance.
            _exporter = exporter ?? throw new ArgumentNullException(nameof(exporter));
            _logger = logger ?? NullLogger.Instance;
        }

        /// <summary>設定に従ってモジュールをエクスポートする。</summary>
        public ExportResult Export(IVbeProject project, ExportOptions options, IOverwriteDecider overwriteDecider)
        {
            if (project == null)
            {
                throw new ArgumentNullException(nameof(project));
            }
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }
            if (overwriteDecider == null)
            {
                throw new ArgumentNullException(nameof(overwriteDecider));
            }

            string outputDirectory = options.OutputDirectory;
            var result = new ExportResult(project.Name, outputDirectory);
            _logger.Info("Export開始: プロジェクト=" + project.Name + ", 出力先=" + outputDirectory);
            _logger.Info($"空のドキュメントモジュールを除外: {options.SkipEmptyDocumentModules}");

            // CreateDirectory does nothing when the folder already exists and creates any missing
            // parents. An error here propagates out of Export before any result is returned.
            Directory.CreateDirectory(outputDirectory);

            // These flags are local to each call and start false, so answers from a previous run
            // never carry over.
            bool overwriteAllApproved = false;
            bool skipAllApproved = false;

            foreach (IVbeComponent component in project.GetComponents())
            {
                if (!ExportFileNaming.ShouldExport(component))
                {
                    _logger.Debug($"{component.Name}: 対象外の種別 ({component.ComponentType}) のためスキップします。");
                    continue;
                }

                string filePath = ExportFileNaming.GetFilePath(component, outputDirectory);

                // The empty check comes before the conflict check, so an empty document module
                // never triggers an overwrite prompt, even when its file exists.
                if (ShouldSkipAsEmpty(component, options))
                {
                    result.Add(new ExportItemResult(component.Name, component.ComponentType, ExportItemStatus.SkippedEmpty, filePath));
                    _logger.Info("空のためスキップ: " + component.Name);
                    continue;
                }

                // For a UserForm, an existing .frx alone also counts as a conflict.
                if (HasConflict(component, outputDirectory))
                {
                    // Once SkipAll has been chosen, every later conflicting component is skipped
                    // without asking; components without a conflict are still exported.
                    if (skipAllApproved)
                    {
                        AddSkipped(result, component, filePath);
                        continue;
                    }

                    // After OverwriteAll the decider is no longer asked, and conflicting files are
                    // overwritten.
                    if (!overwriteAllApproved)
                    {
                        OverwriteChoice choice = overwriteDecider.Decide(filePath, component.Name);
                        switch (choice)
                        {
                            // Cancel returns at once with WasCancelled set. Items already exported
                            // stay in the result and on disk, and the remaining components are not
                            // visited.
                            case OverwriteChoice.Cancel:
                                _logger.Warn("利用者の操作によりエクスポートを中止しました。");
                                result.WasCancelled = true;
                                return result;
                            case OverwriteChoice.SkipAll:
                                skipAllApproved = true;
                                AddSkipped(result, component, filePath);
                                continue;
                            case OverwriteChoice.Skip:
                                AddSkipped(result, component, filePath);
                                continue;
                            // OverwriteAll also exports this component. Overwrite, and any value
                            // without a case, leaves the switch the same way and reaches
                            // ExportOne.
                            case OverwriteChoice.OverwriteAll:
                                overwriteAllApproved = true;
                                break;
                        }
                    }
                }

                ExportOne(result, component, filePath);
            }

            _logger.Info($"Export終了: 成功={result.SucceededCount}, スキップ={result.SkippedCount}, 失敗={result.FailedCount}");
            return result;
        }

        private void ExportOne(ExportResult result, IVbeComponent component, string filePath)
        {
            try
            {
                _exporter.Export(component, filePath);
                result.Add(new ExportItemResult(component.Name, component.ComponentType, ExportItemStatus.Succeeded, filePath));
                _logger.Info("成功: " + component.Name + " -> " + Path.GetFileName(filePath));
            }
            catch (Exception ex) when (ex is COMException || ex is IOException || ex is UnauthorizedAccessException)
            {
                // Only COM, I/O and access errors become Failed items, which lets the loop
                // continue. Any other exception escapes Export, and the partially built result is
                // not returned.
                result.Add(new ExportItemResult(component.Name, component.ComponentType, ExportItemStatus.Failed, filePath, ex));
                _logger.Error("失敗: " + component.Name + " -> " + Path.GetFileName(filePath), ex);
            }
        }

        private void AddSkipped(ExportResult result, IVbeComponent component, string filePath)
        {
            result.Add(new ExportItemResult(component.Name, component.ComponentType, ExportItemStatus.Skipped, filePath));
            _logger.Info("スキップ: " + component.Name);
        }

        private static bool ShouldSkipAsEmpty(IVbeComponent component, ExportOptions options)
        {
            if (!options.SkipEmptyDocumentModules)
            {
                return false;
            }
            if (component.ComponentType != VbeComponentType.Document)
            {
                return false;
            }
            return EmptyCodeDetector.IsEmpty(component);
        }

        /// <summary>
        /// True when any file the component could overwrite already exists. Unsupported types have
        /// no paths, so they never conflict.
        /// </summary>
        private static bool HasConflict(IVbeComponent component, string outputDirectory)
        {
            foreach (string path in ExportFileNaming.GetAffectedFilePaths(component, outputDirectory))
            {
                if (File.Exists(path))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
