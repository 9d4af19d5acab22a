using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Crocuts.Properties;
using Xunit;

// The library keeps its state per user and per process: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Crocuts.Tests
{
    /// <summary>
    /// Points the per-user folders at a temporary folder and receives the SQM uploads on this
    /// machine, before any test touches the library.
    /// </summary>
    internal static class Profile
    {
        public static readonly List<string> Uploads = new List<string>();

        private static readonly string root = Path.Combine(Path.GetTempPath(), "crocuts-tests-" + Guid.NewGuid().ToString("N"));

        private static int users;

        static Profile()
        {
            Environment.SetEnvironmentVariable("HOME", root);
            NewUser();

            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            string url = "http://localhost:" + ((IPEndPoint)port.LocalEndpoint).Port + "/";
            port.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext context = listener.GetContext();
                    using (var reader = new StreamReader(context.Request.InputStream))
                    {
                        string body = reader.ReadToEnd();
                        lock (Uploads)
                        {
                            Uploads.Add(body);
                        }
                    }
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();

            // Mono's settings Upgrade empties the user settings: set what the tests need.
            Settings.Default.SqmUploadUrl = url;
            Settings.Default.SqmUploadInterval = TimeSpan.FromDays(1);
            Settings.Default.SqmLastUpload = DateTime.Now.AddDays(-2);
        }

        /// <summary>
        /// Gives the next test folders of its own, out of reach of the watchers of earlier managers.
        /// </summary>
        public static void NewUser()
        {
            string folder = Path.Combine(root, (++users).ToString());
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(folder, "data"));
            Environment.SetEnvironmentVariable("LOCALAPPDATA", Path.Combine(folder, "local"));
            Directory.CreateDirectory(Path.Combine(folder, "data"));
        }

        public static string Crocut(string type, string name, string note, params string[] commands)
        {
            string targets = string.Empty;
            foreach (string command in commands)
            {
                targets += "<LaunchTarget><Command>" + command + "</Command></LaunchTarget>";
            }
            return string.Format(
                "<Crocut Type=\"{0}\" Name=\"{1}\" Created=\"2026-01-01T00:00:00\" Modified=\"2026-01-01T00:00:00\" Launched=\"2026-01-01T00:00:00\" LaunchCount=\"0\"><Targets>{3}</Targets><Note>{2}</Note></Crocut>",
                type, name, note, targets);
        }

        public static void WriteCrocuts(string file, string crocuts)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file.Replace('\\', '/')));
            File.WriteAllText(file, "<CrocutFile Version=\"" + typeof(CrocutFile).Assembly.GetName().Version + "\"><Crocuts>" + crocuts + "</Crocuts></CrocutFile>");
        }

        /// <summary>
        /// An executable shell script in the test's folder, and its path.
        /// </summary>
        public static string Script(string name, string body)
        {
            string path = Path.Combine(Environment.GetEnvironmentVariable("XDG_DATA_HOME"), name);
            File.WriteAllText(path, "#!/bin/sh\n" + body + "\n");
            Process.Start("chmod", "+x \"" + path + "\"").WaitForExit();
            return path;
        }

        /// <summary>
        /// Polls the condition for up to ten seconds; the library changes its list on other threads.
        /// </summary>
        public static bool WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    if (condition())
                    {
                        return true;
                    }
                }
                catch (Exception)
                {
                    // Read while another thread writes it: try again.
                }
                Thread.Sleep(100);
            }
            return false;
        }
    }
}
