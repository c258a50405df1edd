/*
 * Runs the Windows Forms main form only when no other instance holds the named mutex; a second
 * launch shows an information box and exits without opening a window.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace dalteno
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            // Passing true requests initial ownership, and createdNew comes back false when the
            // named mutex already existed, which is how a running instance is detected.
            using (var mutex = new Mutex(true, "ix-etiket-dev-singleton", out bool createdNew))
            {
                if (!createdNew)
                {
                    MessageBox.Show(
                        "Etiket Yazici Servisi zaten calisiyor.",
                        "Etiket Yazici Servisi",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Information);
                    return;
                }

                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new MainForm());
                GC.KeepAlive(mutex);
            }
        }
    }
}
