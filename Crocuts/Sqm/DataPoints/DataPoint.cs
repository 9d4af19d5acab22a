namespace Crocuts.Sqm.DataPoints
{
    /// <summary>
    /// The ids of the SQM data points. Only those that SqmSessionManager registers hold values.
    /// </summary>
    public enum DataPoint : uint
    {
        CommandIdStream = 1,
        CommandIdStreamAddCount = 2,
        CommandIdStreamCount = 3,
        ExceptionType = 4,
        NumberOfShortcuts = 5,
        NumberOfFunctions = 6,
        NumberOfTargets = 7
    }
}
