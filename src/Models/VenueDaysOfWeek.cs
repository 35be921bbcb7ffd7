/*
 * Stores the days a venue can be visited as seven bool columns and answers for a given weekday
 * through reflection.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace LunchCommand.Models {
    
    ///<summary>
    ///
    /// DateTime.DayOfWeek sadly doesn't fit the database RDBMS well in the way propertyname = false. Ergo this class.
    ///
    ///</summary>
    public class VenueDaysOfWeek {
        
        public VenueDaysOfWeek() {
            // Every day starts as true, so a new venue is open all week until a day is turned off.
            Monday = Tuesday = Wednesday = Thursday = Friday = Saturday = Sunday = true;
        }

        [Column("Mondays")]
        public virtual bool Monday { get; set; }

        [Column("Tuesdays")]
        public virtual bool Tuesday { get; set; }

        [Column("Wednesdays")]
        public virtual bool Wednesday { get; set; }

        [Column("Thursdays")]
        public virtual bool Thursday { get; set; }

        [Column("Fridays")]
        public virtual bool Friday { get; set; }

        [Column("Saturdays")]
        public virtual bool Saturday { get; set; }

        [Column("Sundays")]
        public virtual bool Sunday { get; set; }

        public bool CanGoOnDay(DayOfWeek dow) {
            // Reads the property named like the DayOfWeek value, so DayOfWeek.Friday reads Friday.
            // Property names must match the enum names exactly; the Column names do not matter
            // here.
            return (bool) GetType().GetProperty(Enum.GetName(typeof(DayOfWeek), dow)).GetValue(this);
        }
    }
}
