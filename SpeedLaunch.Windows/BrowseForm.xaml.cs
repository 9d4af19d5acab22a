using System;
using System.ComponentModel;
using System.Windows;
using Microsoft.Win32;
using Crocuts;

namespace SpeedLaunch.Windows {
    /// <summary>
    /// Adds a new shortcut with its first target, or a target to an existing crocut.
    /// </summary>
    public partial class BrowseForm : Window {

        private Crocut crocut;

        public BrowseForm() {
            InitializeComponent();
        }

        public BrowseForm(Crocut crocut)
            : this() {
            this.crocut = crocut;
            Title = String.Format("Add Target to {0}", crocut.Name);
            NamePanel.Visibility = Visibility.Collapsed;
        }

        #region UI events

        protected override void OnInitialized(EventArgs e) {
            base.OnInitialized(e);
            TaskbarMonitor.CenterWindow(this);
        }

        /// <summary>
        /// The shared form of AppContext is hidden and emptied instead of closed, so that Add...
        /// can show it again.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e) {
            base.OnClosing(e);
            if (this == AppContext.BrowseForm) {
                e.Cancel = true;
                NameTextBox.Clear();
                CommandTextBox.Clear();
                Hide();
            }
        }

        private void BrowseButton_Click(object sender, RoutedEventArgs e) {
            OpenFileDialog dialog = new OpenFileDialog();
            if (dialog.ShowDialog(this) == true) {
                CommandTextBox.Text = dialog.FileName;
            }
        }

        /// <summary>
        /// For a function, the text selected in the command box is where the argument goes.
        /// </summary>
        private void OkButton_Click(object sender, RoutedEventArgs e) {
            Crocut target = crocut ?? new Crocut() { InternalName = NameTextBox.Text };
            if (String.IsNullOrEmpty(target.Name) || CommandTextBox.Text.Length == 0) {
                MessageBox.Show("Enter a name and a command.", Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            if (crocut == null && AppContext.CrocutManager.Find(target.Name) != null) {
                MessageBox.Show(String.Format("The shortcut \"{0}\" already exists.", target.Name), Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            LaunchTarget launchTarget = new LaunchTarget() { Command = CommandTextBox.Text };
            if (target.Type == CrocutType.Function) {
                launchTarget.ArgumentRange = new ArgumentRange(CommandTextBox.SelectionStart, CommandTextBox.SelectionStart + CommandTextBox.SelectionLength);
            }
            target.Targets.Add(launchTarget);
            if (crocut == null) {
                AppContext.CrocutManager.Crocuts.Add(target);
            }
            Close();
        }

        #endregion
    }
}
