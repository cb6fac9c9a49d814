/*
 * Turns an ImportResult into a single message and shows it as a warning when any file failed,
 * otherwise as information. BuildMessage expects a non-null result, because only Show checks for
 * null.
 */
using System;
using System.Linq;
using System.Text;
using VBEForge.Core.Ui;
using VBEForge.Import.Import;

namespace VBEForge.Import.UI;

/// <summary>
/// インポート結果の表示。
/// </summary>
public static class ImportResultPresenter
{
    /// <summary>
    /// Caps how many failures are named. With 13 failures, 10 file names are listed, followed by ほか
    /// 3 件.
    /// </summary>
    private const int MaxFailureLines = 10;

    /// <summary>
    /// 結果を完了/一部失敗のメッセージで知らせる。
    /// </summary>
    public static void Show(ImportResult result, string logDirectory)
    {
        if (result == null)
        {
            throw new ArgumentNullException(nameof(result));
        }

        string message = BuildMessage(result, logDirectory);
        if (result.FailedCount > 0)
        {
            UserDialogs.ShowWarning(ImportProductInfo.ProductName, message);
        }
        else
        {
            UserDialogs.ShowInfo(ImportProductInfo.ProductName, message);
        }
    }

    public static string BuildMessage(ImportResult result, string logDirectory)
    {
        var sb = new StringBuilder();

        if (result.FailedCount == 0)
        {
            sb.AppendLine("インポートが完了しました。");
        }
        else
        {
            sb.AppendLine("インポートが完了しましたが、");
            sb.AppendLine("一部のファイルを取り込めませんでした。");
        }

        sb.AppendLine();
        sb.AppendLine("取り込み先プロジェクト:");
        sb.AppendLine(result.ProjectName);
        sb.AppendLine();
        sb.AppendLine("取り込み元:");
        sb.AppendLine(result.SourceDirectory);
        sb.AppendLine();
        sb.AppendLine($"追加: {result.AddedCount}");
        sb.AppendLine($"置き換え: {result.ReplacedCount}");
        sb.AppendLine($"コード差し替え: {result.DocumentsUpdatedCount}");
        // The skip line appears only when something was skipped, while the three import counts
        // always appear, even when they are zero.
        if (result.SkippedCount > 0)
        {
            sb.AppendLine($"スキップ: {result.SkippedCount}");
        }

        if (result.FailedCount > 0)
        {
            sb.AppendLine($"失敗: {result.FailedCount}");
            sb.AppendLine();
            // Failures are listed in Items order, up to MaxFailureLines. The log directory is
            // added only when something failed.
            foreach (ImportItemResult failure in result.Items.Where(i => i.Failed).Take(MaxFailureLines))
            {
                sb.AppendLine($"・{failure.PlanItem.File.FileName}: {failure.Message}");
            }
            if (result.FailedCount > MaxFailureLines)
            {
                sb.AppendLine($"・ほか {result.FailedCount - MaxFailureLines} 件");
            }
            sb.AppendLine();
            sb.AppendLine("詳細はログを確認してください。");
            sb.AppendLine(logDirectory);
        }

        // 取り込んだが注意が必要なものを知らせる。
        foreach (ImportItemResult caution in result.Items.Where(i => i.Succeeded && i.Message != null))
        {
            // Each successful item that still carries a Message gets its own note, placed after
            // any failure block.
            sb.AppendLine();
            sb.AppendLine($"※ {caution.PlanItem.File.FileName}: {caution.Message}");
        }

        sb.AppendLine();
        sb.Append("問題がなければブックを保存してください。");

        return sb.ToString();
    }
}
