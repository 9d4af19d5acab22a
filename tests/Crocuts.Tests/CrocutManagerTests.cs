/*
 * Tests CrocutManager against Crocuts.xml in the profile that the constructor sets up again for
 * each test. They cover loading and case-insensitive Find, background saves and the save on
 * Dispose, keeping the list when the file is locked, merging a file rewritten from outside,
 * setting aside a file of another version or one that does not parse, and moving a file out of the
 * legacy folder. Saves happen in the background, so the checks poll with Profile.WaitFor.
 */
using System;
using System.IO;
using Crocuts.Properties;
using Xunit;

namespace Crocuts.Tests
{
    public class CrocutManagerTests
    {
        public CrocutManagerTests()
        {
            Profile.NewUser();
        }

        private static string Saved
        {
            // Reads the file again on every use, so each check sees the latest write.
            get { return File.ReadAllText(Settings.XmlFile); }
        }

        [Fact]
        public void LoadsFindsIgnoringCaseAndSavesChanges()
        {
            Profile.WriteCrocuts(Settings.XmlFile, Profile.Crocut("Shortcut", "alpha", "first", "/bin/true") + Profile.Crocut("Function", "beta", "second", "/bin/true"));
            using (var manager = new CrocutManager())
            {
                Assert.Equal(2, manager.Crocuts.Count);
                Assert.Same(manager.Crocuts[0], manager.Find("ALPHA"));
                // The function written as "beta" loads with InternalName "beta.", yet Find still
                // matches it by "Beta".
                Assert.Equal("beta.", manager.Find("Beta").InternalName);
                Assert.Null(manager.Find("gamma"));

                manager.Find("alpha").Note = "changed";
                manager.Crocuts.Remove(manager.Find("beta"));
                manager.Crocuts.Add(new Crocut() { Name = "gamma" });
                // Only the last change is waited for. The next two checks expect the earlier edit
                // and removal to be saved by then.
                Assert.True(Profile.WaitFor(() => Saved.Contains("gamma")));
                Assert.Contains("changed", Saved);
                Assert.DoesNotContain("beta", Saved);

                // This change is made just before Dispose, and the check after the block expects
                // Dispose to write it.
                manager.Find("gamma").Note = "pending";
            }

            Assert.Contains("pending", Saved);
        }

        [Fact]
        public void KeepsTheListWhenTheFileCannotBeWritten()
        {
            Profile.WriteCrocuts(Settings.XmlFile, Profile.Crocut("Shortcut", "alpha", "", "/bin/true"));
            using (var manager = new CrocutManager())
            {
                CrocutCollection crocuts = manager.Crocuts;

                // Another program holds the file, so the save fails and the file is set aside.
                using (new FileStream(Settings.XmlFile, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    manager.Find("alpha").Note = "changed";
                    // A failed save leaves exactly one Crocuts-*.xml.log in WorkingFolder.
                    Assert.True(Profile.WaitFor(() => Directory.GetFiles(Settings.WorkingFolder, "Crocuts-*.xml.log").Length == 1));
                }

                // The manager keeps the same collection object. Once the lock is released, a later
                // save succeeds.
                Assert.Same(crocuts, manager.Crocuts);
                Assert.True(Profile.WaitFor(() => Saved.Contains("changed")));
            }
        }

        [Fact]
        public void MergesAFileWrittenFromOutside()
        {
            Profile.WriteCrocuts(Settings.XmlFile, Profile.Crocut("Shortcut", "same", "kept", "/bin/true") + Profile.Crocut("Shortcut", "edited", "before", "/bin/true") + Profile.Crocut("Shortcut", "gone", "", "/bin/true"));
            using (var manager = new CrocutManager())
            {
                Crocut same = manager.Find("same");
                Crocut edited = manager.Find("edited");

                // The file is rewritten while the manager runs. "gone" is dropped, "new" is added
                // and "edited" changes its note.
                Profile.WriteCrocuts(Settings.XmlFile, Profile.Crocut("Shortcut", "same", "kept", "/bin/true") + Profile.Crocut("Shortcut", "edited", "after", "/bin/true") + Profile.Crocut("Shortcut", "new", "", "/bin/true"));

                Assert.True(Profile.WaitFor(() => manager.Find("new") != null && manager.Find("gone") == null && manager.Find("edited").Note == "after"));
                Assert.Equal(3, manager.Crocuts.Count);
                // The unchanged crocut keeps its object, while the edited one is replaced by a new
                // object.
                Assert.Same(same, manager.Find("same"));
                Assert.NotSame(edited, manager.Find("edited"));
            }
        }

        /// <summary>
        /// The old version is set aside without a log. The truncated XML is set aside with a log.
        /// </summary>
        [Theory]
        [InlineData("<CrocutFile Version=\"0.9\"><Crocuts><Crocut Name=\"old\" /></Crocuts></CrocutFile>", false)]
        [InlineData("<CrocutFile Version=\"1.0.0.0\"><Crocuts><Crocut Name=\"old\"", true)]
        public void SetsAsideAFileOfAnotherVersionOrThatDoesNotParse(string content, bool logged)
        {
            Directory.CreateDirectory(Settings.WorkingFolder);
            File.WriteAllText(Settings.XmlFile, content);

            // A program has an entry assembly, which the list needs when it starts again; the test host has none.
            AppDomain program = AppDomain.CreateDomain("LaunchCrocut", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // Runs LaunchCrocut.exe in a separate domain and expects it to exit with 0.
                Assert.Equal(0, program.ExecuteAssembly(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LaunchCrocut.exe")));
            }
            finally
            {
                AppDomain.Unload(program);
            }

            string[] setAside = Directory.GetFiles(Settings.WorkingFolder, "Crocuts-*.xml");
            Assert.Single(setAside);
            Assert.Equal(content, File.ReadAllText(setAside[0]));
            Assert.Equal(logged, File.Exists(setAside[0] + ".log"));
            // The file written afresh no longer holds the set-aside crocut.
            Assert.DoesNotContain("old", Saved);
        }

        [Fact]
        public void MovesTheFileFromTheLegacyFolder()
        {
            Profile.WriteCrocuts(Settings.LegacyXmlFile, Profile.Crocut("Shortcut", "legacy", "", "/bin/true"));
            using (var manager = new CrocutManager())
            {
                Assert.NotNull(manager.Find("legacy"));
            }

            // After the move the legacy file is gone, and its crocut is in the new file.
            Assert.False(File.Exists(Settings.LegacyXmlFile));
            Assert.Contains("legacy", Saved);
        }
    }
}
