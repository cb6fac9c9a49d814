/*
 * Exception for when the VBA project can't be reached, with factory methods that supply Japanese
 * user-facing messages for denied trust access, a password-locked project, or no selected project.
 */
using System;
using VBEForge.Core.Common;

namespace VBEForge.Core.Vbe
{
    public sealed class VbeAccessException : VbeForgeException
    {
        /// <summary>
        /// Guides the user through Excel's Trust Center to allow access to the VBA project object
        /// model.
        /// </summary>
        public const string TrustAccessMessage =
            "VBAプロジェクトへアクセスできません。\r\n\r\nExcelの\r\n[ファイル]\r\n→ [オプション]\r\n→ [トラストセンター]\r\n→ [トラストセンターの設定]\r\n→ [マクロの設定]\r\n\r\nから\r\n\r\n「VBA プロジェクト オブジェクト モデルへのアクセスを信頼する」\r\n\r\nを有効にしてください。";

        public VbeAccessException(string message, Exception innerException = null) : base(message, innerException) { }

        public static VbeAccessException TrustAccessDenied(Exception innerException = null)
        {
            return new VbeAccessException(TrustAccessMessage, innerException);
        }

        /// <summary>
        /// A null projectName leaves the name blank in the message.
        /// </summary>
        public static VbeAccessException ProjectLocked(string projectName)
        {
            return new VbeAccessException(
                $"VBAプロジェクト「{projectName}」はパスワードで保護されています。\r\n\r\nVBEでプロジェクトのロックを解除してから、もう一度実行してください。",
                null
            );
        }

        public static VbeAccessException NoActiveProject()
        {
            return new VbeAccessException(
                "対象となるVBAプロジェクトが見つかりません。\r\n\r\nエクスポートしたいブックを開き、\r\nプロジェクト エクスプローラーでそのプロジェクトを選択してから\r\nもう一度実行してください。",
                null
            );
        }
    }
}
