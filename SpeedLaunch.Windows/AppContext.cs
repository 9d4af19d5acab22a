using Crocuts;

namespace SpeedLaunch.Windows {
    /// <summary>
    /// What the program's windows share; the App sets both at startup.
    /// </summary>
    public static class AppContext {

        public static CrocutManager CrocutManager { get; set; }

        /// <summary>
        /// The form that adds a new shortcut. It hides instead of closing, so it can be shown again.
        /// </summary>
        public static BrowseForm BrowseForm { get; set; }
    }
}
