/*
 * Runs the uninstall routine once, reports the outcome in a message box, then exits.
 */
using System;
using System.Windows.Forms;
using YourFileHost2;

namespace yfh_uninstaller
{
    public class EntryPoint
    {
        [STAThread]
        static void Main()
        {
            try
            {
                ScriptInstaller.Uninstall();
            }
            catch (Exception ex)
            {
                // SystemException types are rethrown uncaught, so only application-level
                // exceptions reach the failure dialog.
                if (ex is SystemException)
                    throw;

                Mordsith.Helper.MessageBoxHelper.ShowException("アンインストール失敗", ex);
                Application.Exit();
                // Returning here keeps the success message from appearing after a failure.
                return;
            }
            MessageBox.Show("インターネットエクスプローラーからメニューを削除しました。", "アンインストール成功");
            Application.Exit();
        }
    }
}
