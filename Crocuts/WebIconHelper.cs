using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Media.Imaging;

namespace Crocuts
{
    /// <summary>
    /// The icons of web sites, downloaded from the site's /favicon.ico into Settings.WebIconFolder.
    /// </summary>
    internal static class WebIconHelper
    {
        // Hosts whose icon has been asked for in this run, so that each is downloaded once.
        private static readonly HashSet<string> requestedHosts = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The cached icon of the site, or the default icon while it is downloaded in the
        /// background; iconArrived is called once the download has written the cache.
        /// </summary>
        public static BitmapFrame GetWebIcon(Uri uri, bool large, EventHandler iconArrived)
        {
            string iconFile = Path.Combine(Properties.Settings.WebIconFolder, uri.Host + ".ico");
            if (File.Exists(iconFile))
            {
                using (var stream = File.OpenRead(iconFile))
                {
                    var frames = BitmapDecoder.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad).Frames.OrderBy(frame => frame.PixelWidth);
                    return large ? frames.Last() : frames.First();
                }
            }

            lock (requestedHosts)
            {
                if (requestedHosts.Add(uri.Host))
                {
                    Directory.CreateDirectory(Properties.Settings.WebIconFolder);
                    var client = new WebClient();
                    client.DownloadFileCompleted += (sender, e) =>
                    {
                        client.Dispose();
                        if (e.Error == null && !e.Cancelled)
                        {
                            iconArrived(null, EventArgs.Empty);
                        }
                    };
                    client.DownloadFileAsync(new Uri(uri, "/favicon.ico"), iconFile);
                }
            }

            return ShellIconHelper.DefaultIcon;
        }
    }
}
