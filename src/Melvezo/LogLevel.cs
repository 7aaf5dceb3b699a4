namespace Melvezo
{
    /// <summary>
    /// Severity of a log entry; Logger.MinimumLevel drops entries below it. The values travel as
    /// Int32 in CustomSerializeRoutine, so keep their numbers.
    /// </summary>
    public enum LogLevel
    {
        Info = 0,
        Warning = 1,
        Error = 2,
        Critical = 3,
    }

    /// <summary>
    /// Where a log entry comes from: the framework's own logger or the engine's log callback.
    /// </summary>
    public enum LogSource
    {
        DebugSystem = 0,
        Unity = 1,
    }

    /// <summary>
    /// The channel key that stands for "no channel".
    /// </summary>
    public enum Null
    {
        Value,
    }
}
