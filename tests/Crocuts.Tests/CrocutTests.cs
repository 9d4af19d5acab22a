/*
 * Tests Crocut.Execute with small shell scripts on a host that has /bin/true and XDG_DATA_HOME. A
 * shortcut runs every target, gathers failures into ShortcutLaunchFailedException and counts the
 * launch. A function puts its argument into its range and keeps recent arguments.
 */
using System;
using System.IO;
using Xunit;

namespace Crocuts.Tests
{
    public class CrocutTests
    {
        public CrocutTests()
        {
            Profile.NewUser();
        }

        [Fact]
        public void ShortcutLaunchesEveryTargetAndCollectsTheFailures()
        {
            string folder = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            string script = Profile.Script("target", "touch \"" + folder + "/$1\"");
            var crocut = new Crocut() { InternalName = "all" };
            crocut.Targets.Add(new LaunchTarget() { Command = "\"" + script + "\" quoted" });
            // This target fails, yet the third still runs, giving exactly one inner exception.
            crocut.Targets.Add(new LaunchTarget() { Command = "/nonexistent/command" });
            crocut.Targets.Add(new LaunchTarget() { Command = script + " plain" });

            var failure = Assert.Throws<ShortcutLaunchFailedException>(() => crocut.Execute());

            Assert.Single(failure.InnerExceptions);
            Assert.True(Profile.WaitFor(() => File.Exists(Path.Combine(folder, "quoted")) && File.Exists(Path.Combine(folder, "plain"))));
            // The launch is counted once even though one target failed.
            Assert.Equal(1, crocut.LaunchCount);
            Assert.True(crocut.Launched > DateTime.Now.AddMinutes(-1));
        }

        [Fact]
        public void FunctionPutsTheArgumentInItsRangeAndKeepsRecentArguments()
        {
            string output = Path.Combine(Environment.GetEnvironmentVariable("XDG_DATA_HOME"), "out");
            string script = Profile.Script("function", "echo \"$*\" > \"" + output + "\"");
            var crocut = new Crocut() { InternalName = "find." };
            // The range runs from script.Length+1 to script.Length+6, which covers "[ARG]". With a
            // script 10 characters long, characters 11 to 16 are replaced by the argument.
            crocut.Targets.Add(new LaunchTarget() { Command = script + " [ARG] end", ArgumentRange = new ArgumentRange(script.Length + 1, script.Length + 6) });

            crocut.Execute("two words");
            Assert.True(Profile.WaitFor(() => File.ReadAllText(output) == "two words end\n"));
            crocut.Execute("other");
            crocut.Execute("two words");

            Assert.Equal(CrocutType.Function, crocut.Type);
            // Repeating "two words" moves it to the front without a duplicate, so the most recent
            // argument comes first.
            Assert.Equal(new[] { "two words", "other" }, crocut.RecentArguments);
        }
    }
}
