/*
 * Shows an About window with the running assembly's version, opens clicked hyperlinks through the
 * shell, and closes on the OK button or the Escape key.
 */
using System;
using System.Reflection;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace SpeedLaunch.Windows
{
    public partial class AboutForm : Window {

        public AboutForm() {
            InitializeComponent();
        }

        public String AppVersion {
            get {
                return String.Format("v{0}", Assembly.GetExecutingAssembly().GetName().Version.ToString());
            }
        }

        #region UI events

        protected override void OnInitialized(EventArgs e) {
            base.OnInitialized(e);
            TaskbarMonitor.CenterWindow(this);
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e) {
            Hyperlink link = sender as Hyperlink;
            // UseShellExecute is set so the link's absolute URI is opened by its registered
            // handler rather than started as an executable path.
            Process.Start(new ProcessStartInfo() { UseShellExecute = true, FileName = link.NavigateUri.AbsoluteUri });
        }

        private void OkButton_Click(object sender, RoutedEventArgs e) {
            Close();
        }

        private void AboutWindow_KeyUp(object sender, System.Windows.Input.KeyEventArgs e) {
            // Only Escape closes the window, on key release; other keys are ignored.
            if (e.Key == Key.Escape)
                this.Close();
        }

        #endregion
        
    }

}
