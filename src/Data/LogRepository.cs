/*
 * Persists log entries. Each save adds the entry and calls SaveChanges at once, which also commits
 * any other pending changes on the same context.
 */
using LunchCommand.Data;
using LunchCommand.Models.Logging;

namespace LunchCommand.Data {
    public class LogRepository {
        
        private LunchCommandContext Context {
            get;
            set;
        }
        
        public LogRepository(LunchCommandContext context) {
            Context = context;
        }

        public void SaveLogEntry(LogEntry entry) {
            Context.LogEntries.Add(entry);
            Context.SaveChanges();
        }
    }
}
