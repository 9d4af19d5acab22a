/*
 * Checks that the SQM command stream records crocuts added, removed and launched through a manager
 * but none loaded or merged from the crocuts file, and that a due upload reaches the local
 * listener.
 */
using System;
using Crocuts.Properties;
using Crocuts.Sqm;
using Crocuts.Sqm.DataPoints;
using Xunit;

namespace Crocuts.Tests
{
    public class SqmSessionManagerTests
    {
        public SqmSessionManagerTests()
        {
            // Fresh folders per test keep earlier managers' watchers away from this test's file.
            Profile.NewUser();
        }

        private static string CommandStream
        {
            // Earlier tests may leave ids here, so tests compare against a snapshot taken first.
            get { return SqmSessionManager.Default.Session[(uint)DataPoint.CommandIdStream].ToString(); }
        }

        [Fact]
        public void RecordsAddsDeletesAndLaunchesButNothingThatAFileLoads()
        {
            Profile.WriteCrocuts(Settings.XmlFile, Profile.Crocut("Shortcut", "loaded", "", "/bin/true"));
            string before = CommandStream;
            using (var manager = new CrocutManager())
            {
                Assert.Equal(before, CommandStream);

                var function = new Crocut() { InternalName = "added." };
                manager.Crocuts.Add(function);
                manager.Crocuts.Remove(manager.Find("loaded"));
                function.Execute("argument");
                // With an empty snapshot, Join yields a leading comma that TrimStart removes.
                string expected = string.Join(",", before, (uint)CommandId.FunctionAdded, (uint)CommandId.ShortcutDeleted, (uint)CommandId.FunctionLaunched).TrimStart(',');
                Assert.Equal(expected, CommandStream);

                Profile.WriteCrocuts(Settings.XmlFile, Profile.Crocut("Shortcut", "merged", "", "/bin/true"));
                // The rewrite is merged on another thread, replacing "added" without recording
                // ids.
                Assert.True(Profile.WaitFor(() => manager.Find("merged") != null && manager.Find("added") == null));
                Assert.Equal(expected, CommandStream);
            }
        }

        [Fact]
        public void UploadsToTheUploadUrlWhenTheIntervalHasPassed()
        {
            Assert.NotNull(SqmSessionManager.Default.Session);

            // The last upload is set two days back with a one-day interval, so a recent timestamp
            // shows an upload ran.
            Assert.True(Profile.WaitFor(() => Settings.Default.SqmLastUpload > DateTime.Now.AddHours(-1)));
            lock (Profile.Uploads)
            {
                Assert.Contains(Profile.Uploads, body => body.Contains("Session=CrocutsSqmSession") && body.Contains("AppId=11"));
            }
        }
    }
}
