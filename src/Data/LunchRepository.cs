/*
 * Finds and stores Lunch records through the shared context.
 */
using System;
using System.Data.Entity;
using System.Linq;
using LunchCommand.Models;

namespace LunchCommand.Data {
    
    public class LunchRepository {
        private LunchCommandContext Context { get;
            set;
        }
        
        public LunchRepository(LunchCommandContext context) {
            Context = context;
        }

        public Lunch FindLunchOfDay(DateTime date) {
            // The range is half-open, from midnight of date up to, but not including, midnight of
            // the next day. A date at 14:30 matches any lunch that day. Only the first match is
            // returned.
            var tomorrow = new DateTime(date.Year, date.Month, date.Day).AddDays(1);
            var today = new DateTime(date.Year, date.Month, date.Day);
            return Context.Lunches.Where(l => l.LunchTime < tomorrow && l.LunchTime >= today).FirstOrDefault();
        }

        public void Save(Lunch lunch) {
            // A positive LunchId marks an existing row as Modified. Zero means a new lunch to
            // insert.
            if (lunch.LunchId > 0) {
                Context.Entry(lunch).State = EntityState.Modified;
            }
            else {
                Context.Lunches.Add(lunch);
            }
            Context.SaveChanges();
        }
    }
}
