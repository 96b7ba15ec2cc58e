namespace ConetCommon.Logs
{
    /// <summary>
    /// Log categories.
    /// </summary>
    public enum LogTypes
    {
        Others,
    }
}
