/*
 * Thin wrappers over MessageBox and FolderBrowserDialog. The three message methods differ only in
 * the icon shown, and each call blocks until the user dismisses the dialog.
 */
using System.IO;
using System.Windows.Forms;

namespace VBEForge.Core.Ui
{
    // ユーザー向けダイアログの薄いラッパー。
    // 文言とタイトルは呼び出し側で渡す。
    public static class UserDialogs
    {
        /// <summary>
        /// Returns the chosen path, or null when the dialog is cancelled. initialDirectory is
        /// applied only when it names an existing folder; otherwise the dialog opens at its default
        /// location.
        /// </summary>
        public static string SelectFolder(string title, string initialDirectory = null)
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog
            {
                Description = title,
                ShowNewFolderButton = true
            })
            {
                if (!string.IsNullOrEmpty(initialDirectory) && Directory.Exists(initialDirectory))
                {
                    dialog.SelectedPath = initialDirectory;
                }

                return dialog.ShowDialog() == DialogResult.OK ? dialog.SelectedPath : null;
            }
        }

        public static void ShowInfo(string caption, string message)
        {
            // MessageBox.Show takes the message first and the caption second, the reverse of this
            // method's parameter order.
            MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public static void ShowWarning(string caption, string message)
        {
            MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        public static void ShowError(string caption, string message)
        {
            MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        // Returns true only when the user explicitly chooses Yes.
        public static bool Confirm(string caption, string message)
        {
            return MessageBox.Show(message, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
        }
    }
}
