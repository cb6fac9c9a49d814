/*
 * Turns an ExportResult into one of three message boxes. Show picks the message by priority. A
 * cancelled run gets the cancelled text even if some items failed. Otherwise any failure gets a
 * warning naming the log folder, and only a run with no failures gets the success summary. Each
 * Build method returns a plain string, trimmed of the trailing newline that AppendLine leaves.
 */
using System;
using System.Text;
using VBEForge.Core.Ui;
using VBEForge.Export.Export;

namespace VBEForge.Export.UI
{
    /// <summary>
    /// エクスポート結果をダイアログに表示する。
    /// 文言の生成は静的メソッドに分離し、ダイアログ表示なしで検証できるようにしている。
    /// </summary>
    public static class ExportResultPresenter
    {
        private const string Caption = ExportProductInfo.ProductName;

        public static void Show(ExportResult result, string logDirectory)
        {
            if (result == null)
            {
                throw new ArgumentNullException(nameof(result));
            }

            if (result.WasCancelled)
            {
                UserDialogs.ShowInfo(Caption, BuildCancelledMessage(result));
                return;
            }

            if (result.FailedCount > 0)
            {
                UserDialogs.ShowWarning(Caption, BuildPartialFailureMessage(result, logDirectory));
                return;
            }

            UserDialogs.ShowInfo(Caption, BuildSuccessMessage(result));
        }

        public static string BuildSuccessMessage(ExportResult result)
        {
            var builder = new StringBuilder();
            builder.AppendLine("エクスポートが完了しました。");
            builder.AppendLine();
            AppendCommonHeader(builder, result);
            builder.AppendLine();
            // The breakdown counts only succeeded items, so skipped and empty-skipped components
            // appear only in the lines below.
            AppendBreakdown(builder, result);

            // A separating blank line is added only when at least one skip line follows.
            if (result.SkippedCount > 0 || result.SkippedEmptyCount > 0)
            {
                builder.AppendLine();
            }
            if (result.SkippedCount > 0)
            {
                builder.AppendLine($"スキップ: {result.SkippedCount}");
            }
            if (result.SkippedEmptyCount > 0)
            {
                builder.AppendLine($"空のため除外: {result.SkippedEmptyCount}");
            }
            return builder.ToString().TrimEnd();
        }

        public static string BuildPartialFailureMessage(ExportResult result, string logDirectory)
        {
            var builder = new StringBuilder();
            builder.AppendLine("エクスポートが完了しましたが、");
            builder.AppendLine("一部のオブジェクトを出力できませんでした。");
            builder.AppendLine();
            AppendCommonHeader(builder, result);
            builder.AppendLine();
            // Unlike the success text, this one shows totals only, without the per-type breakdown.
            builder.AppendLine($"成功: {result.SucceededCount}");
            builder.AppendLine($"失敗: {result.FailedCount}");
            if (result.SkippedCount > 0)
            {
                builder.AppendLine($"スキップ: {result.SkippedCount}");
            }
            if (result.SkippedEmptyCount > 0)
            {
                builder.AppendLine($"空のため除外: {result.SkippedEmptyCount}");
            }
            builder.AppendLine();
            builder.AppendLine("詳細はログを確認してください。");
            // The log folder goes on a line of its own, last in the message.
            builder.AppendLine(logDirectory);
            return builder.ToString().TrimEnd();
        }

        public static string BuildCancelledMessage(ExportResult result)
        {
            var builder = new StringBuilder();
            builder.AppendLine("エクスポートを中止しました。");
            builder.AppendLine();
            // Only the number of files written before cancelling is reported; skips and failures
            // are not mentioned.
            builder.AppendLine($"中止までに出力したファイル: {result.SucceededCount}");
            return builder.ToString().TrimEnd();
        }

        private static void AppendCommonHeader(StringBuilder builder, ExportResult result)
        {
            builder.AppendLine("対象プロジェクト:");
            builder.AppendLine(result.ProjectName);
            builder.AppendLine();
            builder.AppendLine("出力先:");
            builder.AppendLine(result.OutputDirectory);
        }

        private static void AppendBreakdown(StringBuilder builder, ExportResult result)
        {
            // The type enum is qualified through the enclosing VBEForge namespace because this
            // file has no using for VBEForge.Core.Vbe.
            builder.AppendLine($"標準モジュール: {result.CountSucceeded(Core.Vbe.VbeComponentType.StandardModule)}");
            builder.AppendLine($"クラスモジュール: {result.CountSucceeded(Core.Vbe.VbeComponentType.ClassModule)}");
            builder.AppendLine($"UserForm: {result.CountSucceeded(Core.Vbe.VbeComponentType.UserForm)}");
            builder.AppendLine($"ドキュメントモジュール: {result.CountSucceeded(Core.Vbe.VbeComponentType.Document)}");
            builder.AppendLine();
            // ProjectExporter exports only these four types, so the total equals the sum of the
            // four lines above.
            builder.AppendLine($"合計: {result.SucceededCount}");
        }
    }
}
