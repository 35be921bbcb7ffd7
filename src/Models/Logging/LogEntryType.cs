/*
 * Severity levels that are passed to ILogger.Log with each message.
 */
namespace LunchCommand.Models.Logging
{
    public enum LogEntryType
    {
        Info,
        Warn,
        Error
    }
}
