/*
 * Entity Framework model of a lunch venue: column rules and indexes come from data annotations,
 * and past lunches are split into regular visits and quick visits through two navigation
 * collections. Last-visit dates are computed lazily from those collections, and the day counts and
 * display text are derived from them. Equality and hashing use the database ID once one is
 * assigned, and the name before that.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration.Conventions;
using System.Linq;

namespace LunchCommand.Models
{
    public class Venue : IEquatable<Venue>
    {
        [NotMapped]
        private Lazy<DateTime?> LastVisitLazy;
        [NotMapped]
        private Lazy<DateTime?> LastVisitAsQuickLazy;
        public Venue()
        {
            // Defaults for a new venue: at least one week between visits, a creation time of now,
            // and an empty day-of-week set.
            this.MinWeeksBetweenVisits = 1;
            this.DateCreated = DateTime.Now;
            this.DaysOfWeek = new VenueDaysOfWeek();
            // Computed once per instance, on the first read of LastVisited; a null or empty
            // Lunches collection gives null, and later changes to the collection don't alter the
            // cached date.
            this.LastVisitLazy = new Lazy<DateTime?>(() =>
            {
                if (this.Lunches == null || !this.Lunches.Any())
                    return null;
                return this.Lunches.Max(l => l.LunchTime);
            });
            // Same caching as above, applied to QuickLunches.
            this.LastVisitAsQuickLazy = new Lazy<DateTime?>(() =>
            {
                if (this.QuickLunches == null || !this.QuickLunches.Any())
                    return null;
                return this.QuickLunches.Max(l => l.LunchTime);
            });
        }

        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int VenueID { get; set; }

        [MaxLength(50), MinLength(3)]
        [Index(IsUnique = true)]
        [Required]
        public string Name { get; set; }

        [MaxLength(1000), MinLength(10)]
        public string Description { get; set; }

        [MaxLength(1000), MinLength(10)]
        public string Address { get; set; }

        public int GenreID { get; set; }

        public bool IsQuick { get; set; }

        [Required]
        public int MinWeeksBetweenVisits { get; set; }

        public VenueDaysOfWeek DaysOfWeek { get; set; }

        [Index]
        public bool Deleted { get; set; }
        public DateTime DateCreated { get; set; }
        [ForeignKey("CreatedById")]
        public virtual User CreatedBy { get; set; }
        public int? CreatedById { get; set; }

        #region Special Venues

        public bool IsSpecial { get; set; }

        #endregion

        #region Navigation Properties

        public virtual Genre Genre { get; set; }

        public virtual ICollection<UserVenueChoice> UsersWhoChose { get; set; }

        [InverseProperty("Venue")]
        public virtual ICollection<Lunch> Lunches { get; set; }

        [InverseProperty("QuickVenue")]
        public virtual ICollection<Lunch> QuickLunches { get; set; }

        #endregion

        #region Non-mapped Properties

        public DateTime? LastVisited
        {
            get
            {
                return LastVisitLazy.Value;
            }
        }
        public DateTime? LastVisitedAsQuick 
        { 
            get
            {
                return LastVisitAsQuickLazy.Value;
            }
        }

        public int? DaysSinceLastVisit
        {
            get
            {
                if (LastVisited == null)
                    return null;
                // Rounds rather than truncates, so 2.6 days gives 3; Math.Round on a double rounds
                // halves to even, so 2.5 gives 2.
                return (int)Math.Round((DateTime.Now - LastVisited.Value).TotalDays);
            }
        }
        public int? DaysSinceLastVisitAsQuick
        {
            get
            {
                if (!this.LastVisitedAsQuick.HasValue)
                    return null;
                else
                    return (int)Math.Round((DateTime.Now - LastVisitedAsQuick.Value).TotalDays);
            }
        }

        public string LastVisitedString 
        {
            get
            {
                // Maps null to Never, 0 to Today, 1 to Yesterday, and otherwise formats the count,
                // so 5 gives "5 days ago".
                if (DaysSinceLastVisit == null)
                    return "Never";
                else if (DaysSinceLastVisit == 0)
                    return "Today";
                else if (DaysSinceLastVisit == 1)
                    return "Yesterday";
                else
                    return String.Format("{0} days ago", DaysSinceLastVisit);
            }
        }

        #endregion

        public bool Equals(Venue other)
        {
            if (other == null)
                return false;
            // Follows the ID-or-name rule in GetHashCode, comparing the keys themselves.
            if (VenueID > 0 || other.VenueID > 0)
                return VenueID == other.VenueID;
            return Name == other.Name;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Venue);
        }
        
        /// <summary>
        /// A positive VenueID is used directly as the hash; an unsaved venue with ID 0 hashes by
        /// Name, so its hash changes once the database assigns an ID.
        /// </summary>
        public override int GetHashCode()
        {
            if (VenueID > 0)
                return VenueID;
            else
                return Name.GetHashCode();
        }

        /// <summary>
        /// Returns the whole days since the last regular or quick visit, using def in place of a
        /// missing visit. Subtracting from DateTime.Today (midnight) and casting truncates, so a
        /// visit yesterday at 18:00 is 0.25 days before today's midnight and gives 0, unlike the
        /// rounding in DaysSinceLastVisit.
        /// </summary>
        public int GetDaysSinceLastVisit(bool asQuick, DateTime def)
        {
            DateTime lastVisit = DateTime.Now;
            if (asQuick)
                lastVisit = LastVisitedAsQuick ?? def;
            else
                lastVisit = LastVisited ?? def;
            return (int)(DateTime.Today - lastVisit).TotalDays;
        }
    }
}
