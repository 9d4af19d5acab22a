/*
 * A console front end over CrocutManager, whose using block disposes it on every return path. With
 * no arguments it prints each crocut's internal name and note, separated by a tab; otherwise it
 * looks up the first argument, executes it, and reports any failures and the launch count.
 */
using System;
using System.Linq;
using Crocuts;

namespace LaunchCrocut
{
    /// <summary>
    /// Lists the crocuts of the per-user Crocuts.xml, or launches the one named by the first
    /// argument with the rest of the arguments as its argument.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            using (var manager = new CrocutManager())
            {
                if (args.Length == 0)
                {
                    foreach (Crocut crocut in manager.Crocuts)
                    {
                        Console.WriteLine("{0}\t{1}", crocut.InternalName, crocut.Note);
                    }
                    return 0;
                }

                // A missing name is the only case that returns exit code 1.
                Crocut found = manager.Find(args[0]);
                if (found == null)
                {
                    Console.Error.WriteLine("No crocut named \"{0}\".", args[0]);
                    return 1;
                }

                try
                {
                    // Arguments "g cats dogs" run g with the argument "cats dogs"; "g" alone
                    // passes an empty string.
                    found.Execute(String.Join(" ", args.Skip(1)));
                }
                catch (ShortcutLaunchFailedException e)
                {
                    // Each inner exception's message goes to standard error; the launch count is
                    // still printed and 0 returned.
                    foreach (Exception failure in e.InnerExceptions)
                    {
                        Console.Error.WriteLine(failure.Message);
                    }
                }
                Console.WriteLine("{0} launched {1} times.", found.InternalName, found.LaunchCount);
                return 0;
            }
        }
    }
}
