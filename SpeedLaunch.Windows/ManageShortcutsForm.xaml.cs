/*
 * Lets the user manage the Crocut shortcuts held by AppContext.CrocutManager. A shortcut, or one
 * of its launch targets, is deleted only after a Yes/No confirmation. Shortcuts and targets are
 * added through BrowseForm dialogs. The Delete and Add Target buttons start disabled, and the
 * SelectionChanged handlers enable them only while their list box has a selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Microsoft.Win32;
using Crocuts;

namespace SpeedLaunch.Windows {
    public partial class ManageShortcutsForm : Window {

        public ManageShortcutsForm() {
            InitializeComponent();
        }

        /// <summary>
        /// Each call returns whatever AppContext.CrocutManager.Crocuts holds at that moment; the
        /// form keeps no collection of its own.
        /// </summary>
        public CrocutCollection Crocuts {
            get {
                return AppContext.CrocutManager.Crocuts;
            }
        }

        #region UI events

        protected override void OnInitialized(EventArgs e) {
            base.OnInitialized(e);
            TaskbarMonitor.CenterWindow(this);

            // Both button groups start disabled because nothing is selected when the window opens.
            EnableShortcutListButtons(false);
            EnableTargetListButtons(false);
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e) {
            this.Close();
        }

        private void DeleteShortcutButton_Click(object sender, RoutedEventArgs e) {
            Crocut crocut = ShortcutListBox.SelectedItem as Crocut;
            if (crocut != null) {
                // The default result is No, so accepting the prompt's default keeps the shortcut.
                MessageBoxResult result = MessageBox.Show(String.Format("Delete the shortcut \"{0}\"?", crocut.Name), "Delete Shortcut", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                if (result == MessageBoxResult.Yes) {
                    AppContext.CrocutManager.Crocuts.Remove(crocut);
                }
            }
        }

        private void AddShortcutButton_Click(object sender, RoutedEventArgs e) {
            // Opens the shared BrowseForm from AppContext modally, unlike AddTargetButton_Click,
            // which builds a new BrowseForm for the selected shortcut.
            AppContext.BrowseForm.ShowDialog();
        }

        private void DeleteTargetButton_Click(object sender, RoutedEventArgs e) {
            Crocut crocut = ShortcutListBox.SelectedItem as Crocut;
            LaunchTarget target = TargetListBox.SelectedItem as LaunchTarget;
            // A shortcut and a target must both be selected; otherwise the click does nothing.
            if (crocut != null && target != null) {
                MessageBoxResult result = MessageBox.Show(String.Format("Delete the target \"{0}\" from shortcut {1}?", target.Command, crocut.Name), "Delete Target", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                if (result == MessageBoxResult.Yes) {
                    // Removes the target from the selected shortcut's own Targets collection, not
                    // from the manager's list of shortcuts.
                    crocut.Targets.Remove(target);
                }
            }
        }

        private void AddTargetButton_Click(object sender, RoutedEventArgs e) {
            Crocut crocut = ShortcutListBox.SelectedItem as Crocut;
            if (crocut != null) {
                // The form receives the selected Crocut, and ShowDialog blocks this handler until
                // the form closes.
                BrowseForm form = new BrowseForm(crocut);
                form.ShowDialog();
            }
        }

        private void ShortcutListBox_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // SelectedIndex is -1 when nothing is selected, which disables the buttons; any index
            // of 0 or above enables them.
            EnableShortcutListButtons(ShortcutListBox.SelectedIndex > -1);
        }

        private void TargetListBox_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            EnableTargetListButtons(TargetListBox.SelectedIndex > -1);
        }

        #endregion

        #region Private methods

        private void EnableShortcutListButtons(bool enable) {
            // The null checks guard against calls made before the XAML-named buttons have been
            // assigned, since SelectionChanged can fire while the page is still loading.
            if (DeleteShortcutButton != null)
                DeleteShortcutButton.IsEnabled = enable;
            if (AddTargetButton != null)
                AddTargetButton.IsEnabled = enable;
        }

        /// <summary>
        /// Only the Delete Target button depends on the target list's selection.
        /// </summary>
        private void EnableTargetListButtons(bool enable) {
            if (DeleteTargetButton != null)
                DeleteTargetButton.IsEnabled = enable;
        }

        #endregion
    }

}
