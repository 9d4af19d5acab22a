namespace Crocuts.Sqm.DataPoints
{
    /// <summary>
    /// The commands recorded in the command id stream.
    /// </summary>
    public enum CommandId : uint
    {
        ShortcutAdded = 1,
        ShortcutDeleted = 2,
        ShortcutLaunched = 3,
        FunctionAdded = 4,
        FunctionDeleted = 5,
        FunctionLaunched = 6,
        LaunchTargetAdded = 7,
        LaunchTargetDeleted = 8,
        LaunchTargetLaunched = 9
    }
}
