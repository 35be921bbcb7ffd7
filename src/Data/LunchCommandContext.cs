/*
 * Defines the Entity Framework model and the sets the other code queries, connecting through the
 * connection string named DefaultConnection.
 */
using System.Collections.Generic;
using System.Data.Entity.ModelConfiguration.Conventions;
using System.Linq;
using System.Linq.Expressions;
using LunchCommand.Models;
using LunchCommand.Models.Logging;

namespace LunchCommand.Data {
    
    ///<summary>
    ///Context object for Entity Framework code first to initialize models and DB connections.
    ///</summary>
    public class LunchCommandContext : System.Data.Entity.DbContext {
    
        public LunchCommandContext() : base("DefaultConnection") {
        }

        public System.Data.Entity.IDbSet<Venue> Venues { get; set; }
        
        /// <summary>
        /// Leaves out soft-deleted venues. The result is still a deferred query, so each
        /// enumeration goes back to the database.
        /// </summary>
        public IEnumerable<Venue> ActiveVenues {
            get {
                return Venues.Where(v => !v.Deleted);
            }
        }
        public System.Data.Entity.IDbSet<Genre> Genres { get; set; }
        public System.Data.Entity.IDbSet<User> Users { get; set; }
        public System.Data.Entity.IDbSet<Lunch> Lunches { get; set; }
        public System.Data.Entity.IDbSet<LogEntry> LogEntries { get; set; }

        protected override void OnModelCreating(System.Data.Entity.DbModelBuilder modelBuilder) {
            // Tables take the singular entity names, so Venue maps to a table named Venue rather
            // than Venues.
            modelBuilder.Conventions.Remove<PluralizingTableNameConvention>();
        }

        
        
    }
}
