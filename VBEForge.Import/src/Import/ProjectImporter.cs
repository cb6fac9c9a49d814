/*
 * Executes an ImportPlan against the project one item at a time, in plan order, and collects an
 * ImportResult. Each item is isolated: expected exceptions are logged and recorded, and the loop
 * moves on to the next item. Add and Replace report when the project gave the imported component a
 * different name. Document updates only swap the code text.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using VBEForge.Core.Common;
using VBEForge.Core.Logging;
using VBEForge.Core.Vbe;

namespace VBEForge.Import.Import;

/// <summary>計画どおりに VBE へ取り込む。失敗しても残りは続けます。</summary>
public sealed class ProjectImporter
{
    private readonly ILogger _logger;

    public ProjectImporter(ILogger? logger = null)
    {
        _logger = logger ?? NullLogger.Instance;
    }

    public ImportResult Import(IVbeProject project, ImportPlan plan, string sourceDirectory)
    {
        if (project is null) throw new ArgumentNullException(nameof(project));
        if (plan is null) throw new ArgumentNullException(nameof(plan));

        var result = new ImportResult(project.Name, sourceDirectory);
        _logger.Info($"Import開始: プロジェクト={project.Name}, 取り込み元={sourceDirectory}");

        foreach (var item in plan.Items)
        {
            // Execute catches the expected exceptions itself, so one failing file does not stop
            // the remaining items; other exception types propagate and end the whole run.
            result.Add(Execute(project, item));
        }

        _logger.Info($"Import終了: 追加={result.AddedCount}, 置き換え={result.ReplacedCount}, " +
                     $"ドキュメント更新={result.DocumentsUpdatedCount}, スキップ={result.SkippedCount}, 失敗={result.FailedCount}");
        return result;
    }

    private ImportItemResult Execute(IVbeProject project, ImportPlanItem item)
    {
        var file = item.File;

        // Skips are recorded with their planned reason and never touch the project.
        if (item.Action == ImportAction.Skip)
        {
            _logger.Info($"スキップ: {file.FileName} ({item.Reason})");
            return new ImportItemResult(item, succeeded: false, message: item.Reason);
        }

        try
        {
            string? note;
            switch (item.Action)
            {
                case ImportAction.Add:
                    note = Add(project, file);
                    break;
                case ImportAction.Replace:
                    note = Replace(project, file);
                    break;
                case ImportAction.UpdateDocument:
                    note = UpdateDocument(project, file);
                    break;
                default:
                    // Any other action value lands here; InvalidOperationException is caught
                    // below, so it becomes a failure of this item only.
                    throw new InvalidOperationException($"未対応の処理です: {item.Action}");
            }

            _logger.Info($"成功: {file.FileName} -> {file.ComponentName} ({item.Action})");
            return new ImportItemResult(item, succeeded: true, message: note);
        }
        catch (VbeForgeException ex)
        {
            _logger.Error($"失敗: {file.FileName}", ex);
            return new ImportItemResult(item, succeeded: false, message: ex.Message, error: ex);
        }
        catch (Exception ex) when (ex is COMException or InvalidOperationException or ArgumentException or IOException or UnauthorizedAccessException)
        {
            _logger.Error($"失敗: {file.FileName}", ex);
            return new ImportItemResult(item, succeeded: false, message: "取り込めませんでした（詳細はログ）", error: ex);
        }
    }

    private static string? Add(IVbeProject project, SourceFile file)
    {
        var imported = project.ImportComponent(file.FilePath);
        return RenamedNote(file, imported);
    }

    private static string? Replace(IVbeProject project, SourceFile file)
    {
        // The component is looked up again when the item runs instead of being taken from the
        // plan, so a name that has disappeared since planning fails only this item.
        var existing = Find(project, file.ComponentName)
            ?? throw new InvalidOperationException($"置き換え対象が見つかりません: {file.ComponentName}");
        var imported = project.ReplaceComponent(existing, file.FilePath);
        return RenamedNote(file, imported);
    }

    private static string? UpdateDocument(IVbeProject project, SourceFile file)
    {
        var document = Find(project, file.ComponentName)
            ?? throw new InvalidOperationException($"ドキュメントモジュールが見つかりません: {file.ComponentName}");
        // Only the code extracted from the file is written. The document module is never removed
        // and re-imported, so the sheet or workbook object itself is kept.
        document.ReplaceCode(DocumentCodeExtractor.Extract(file.Content));
        return null; // ドキュメントモジュールは名前も種類も変えられないので、名前の確認は要らない
    }

    /// <summary>
    /// Ignores case, matching how the planner paired files with components.
    /// </summary>
    private static IVbeComponent? Find(IVbeProject project, string name) =>
        project.GetComponents().FirstOrDefault(component =>
            string.Equals(component.Name, name, StringComparison.OrdinalIgnoreCase));

    /// <summary>取り込んだ結果の名前が想定と違うとき、括弧書きの補足を返します。</summary>
    private static string? RenamedNote(SourceFile file, IVbeComponent imported)
    {
        // If the file expects Util but the project reports Util1, the note names Util1; a
        // difference only in letter case gives no note.
        if (string.Equals(imported.Name, file.ComponentName, StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }
        return $"「{imported.Name}」という名前で取り込まれました";
    }
}
