using System.Windows;

namespace SpeedLaunch.Windows {
    public static class TaskbarMonitor {

        /// <summary>
        /// Centres the window in the work area, the part of the screen that the taskbar leaves.
        /// It is placed again whenever its size changes, as it does when it sizes to its content.
        /// </summary>
        public static void CenterWindow(Window window) {
            window.WindowStartupLocation = WindowStartupLocation.Manual;
            window.SizeChanged += (sender, e) => {
                Rect workArea = SystemParameters.WorkArea;
                window.Left = workArea.Left + (workArea.Width - window.ActualWidth) / 2;
                window.Top = workArea.Top + (workArea.Height - window.ActualHeight) / 2;
            };
        }
    }
}
