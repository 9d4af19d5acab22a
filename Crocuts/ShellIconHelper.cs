/*
 * Turns the icons that the Windows shell gives to paths into frozen WPF BitmapFrames.
 * GetAssociatedIcon asks SHGetFileInfo about the path itself and falls back to DefaultIcon, the
 * icon the shell gives any ".exe" name, which is looked up lazily and then cached. GetShellIcon
 * copies the native icon into a managed bitmap and destroys the handle before it returns.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace Crocuts
{
    /// <summary>
    /// Icons that the Windows shell associates with files, folders and UNC paths.
    /// </summary>
    internal static class ShellIconHelper
    {
        private const uint SHGFI_ICON = 0x100;
        private const uint SHGFI_LARGEICON = 0x0;
        private const uint SHGFI_SMALLICON = 0x1;
        private const uint SHGFI_USEFILEATTRIBUTES = 0x10;
        private const uint FILE_ATTRIBUTE_NORMAL = 0x80;

        /// <summary>
        /// Stays null while the shell returns no icon, so the lookup is tried again on the next
        /// read.
        /// </summary>
        private static BitmapFrame defaultIcon;

        /// <summary>
        /// The shell's generic application icon.
        /// </summary>
        public static BitmapFrame DefaultIcon
        {
            get
            {
                if (defaultIcon == null)
                {
                    // With SHGFI_USEFILEATTRIBUTES the shell goes by the name and
                    // FILE_ATTRIBUTE_NORMAL alone, so no file called ".exe" has to exist.
                    defaultIcon = GetShellIcon(".exe", SHGFI_USEFILEATTRIBUTES, true);
                }
                return defaultIcon;
            }
        }

        /// <summary>
        /// The large or small shell icon of a local or UNC path, or DefaultIcon when the shell has
        /// none.
        /// </summary>
        public static BitmapFrame GetAssociatedIcon(Uri uri, bool large)
        {
            return GetShellIcon(uri.LocalPath, 0, large) ?? DefaultIcon;
        }

        private static BitmapFrame GetShellIcon(string path, uint flags, bool large)
        {
            var info = new SHFILEINFO();
            // SHGFI_LARGEICON is 0, so only the small case sets a bit.
            flags |= SHGFI_ICON | (large ? SHGFI_LARGEICON : SHGFI_SMALLICON);
            // A zero return or an empty hIcon both mean that there is no icon. The null lets the
            // caller choose a fallback.
            if (SHGetFileInfo(path, FILE_ATTRIBUTE_NORMAL, ref info, (uint)Marshal.SizeOf(info), flags) == IntPtr.Zero || info.hIcon == IntPtr.Zero)
            {
                return null;
            }

            try
            {
                var source = Imaging.CreateBitmapSourceFromHIcon(info.hIcon, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                var frame = BitmapFrame.Create(source);
                frame.Freeze();
                return frame;
            }
            finally
            {
                // The handle is destroyed even when the conversion throws.
                DestroyIcon(info.hIcon);
            }
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

        [DllImport("user32.dll")]
        private static extern bool DestroyIcon(IntPtr hIcon);
    }
}
