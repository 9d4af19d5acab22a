using System;
using System.Windows;
using Crocuts;
using Forms = System.Windows.Forms;

namespace SpeedLaunch.Windows {
    /// <summary>
    /// The program lives in the notification area: its icon's menu opens the windows, and Exit
    /// ends it.
    /// </summary>
    public partial class App : Application {

        private Forms.NotifyIcon notifyIcon;

        private void Application_Startup(object sender, StartupEventArgs e) {
            AppContext.CrocutManager = new CrocutManager(Dispatcher);
            AppContext.BrowseForm = new BrowseForm();

            notifyIcon = new Forms.NotifyIcon();
            notifyIcon.Icon = System.Drawing.SystemIcons.Application;
            notifyIcon.Text = "SpeedLaunch";
            notifyIcon.ContextMenuStrip = new Forms.ContextMenuStrip();
            notifyIcon.ContextMenuStrip.Items.Add("Manage Shortcuts...", null, (s, args) => new ManageShortcutsForm().Show());
            notifyIcon.ContextMenuStrip.Items.Add("About...", null, (s, args) => new AboutForm().Show());
            notifyIcon.ContextMenuStrip.Items.Add("Exit", null, (s, args) => Shutdown());
            notifyIcon.Visible = true;
        }

        /// <summary>
        /// Disposing the manager writes a pending save.
        /// </summary>
        private void Application_Exit(object sender, ExitEventArgs e) {
            AppContext.CrocutManager.Dispose();
            notifyIcon.Dispose();
        }
    }
}
