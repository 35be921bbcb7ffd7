/*
 * Contract for writing one message tagged with an Info, Warn or Error severity.
 */
namespace LunchCommand.Models.Logging
{
    public interface ILogger
    {
        void Log(LogEntryType entryType, string message);
    }
}
