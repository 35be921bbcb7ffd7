/*
 * Implements ILogger by saving each message as a LogEntry through the repository, stamped with
 * local time.
 */
using System;
using LunchCommand.Data;

namespace LunchCommand.Models.Logging {
    
    ///<summary>
    ///Database implementation of a logger
    ///</summary>
    public class DatabaseLogger : ILogger {
        
        private LogRepository LogRepo { get; set;}
        
        
        public DatabaseLogger(LogRepository repo) {            
            LogRepo = repo;            
        }

        public void Log(LogEntryType entryType, string message) {

            // This saves at once, so logging also commits other pending changes on the shared
            // context.
            LogRepo.SaveLogEntry(new LogEntry {
                Message = message,
                Timestamp = DateTime.Now,
                Type = entryType
            });
        }
        
    }
}
