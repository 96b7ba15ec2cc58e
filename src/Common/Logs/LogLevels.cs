namespace ConetCommon.Logs
{
    /// <summary>
    /// Log levels; ErrorAndFileOutput also goes to the log file.
    /// </summary>
    public enum LogLevels
    {
        Normal,
        Warning,
        Error,
        ErrorAndFileOutput,
    }
}
