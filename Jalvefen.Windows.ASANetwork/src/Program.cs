/*
 * Starts the Windows Forms application: it sets the saved user language as the thread culture,
 * upgrades stored settings when flagged, writes a separator to the log and runs the Orders form.
 */
using System;
using System.Windows.Forms;
using NLog;

namespace Jalvefen.Windows.ASANetwork
{
    static class Program
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            System.Threading.Thread.CurrentThread.CurrentCulture = Properties.Settings.Default.UserLanguage;
            System.Threading.Thread.CurrentThread.CurrentUICulture = Properties.Settings.Default.UserLanguage;

            // The flag is cleared and saved after Upgrade, so the upgrade runs on only one start.
            if (Properties.Settings.Default.SettingsUpgradeRequired)
            {
                Properties.Settings.Default.Upgrade();
                Properties.Settings.Default.SettingsUpgradeRequired = false;
                Properties.Settings.Default.Save();
            }
            logger.Info("");
            logger.Info("********** ********** **********");
            logger.Info("");

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Run blocks on this STA thread until the Orders form closes.
            Application.Run(new Orders());
        }
    }
}
