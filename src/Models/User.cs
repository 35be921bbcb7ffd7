using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace LunchCommand.Models {


    public class User {

        /// <summary>
        /// All three timestamps start at the same local moment, so a new user counts as having just
        /// acted and just decided.
        /// </summary>
        public User() {
            CreationDate = DateTime.Now;
            LastActionTime = CreationDate;
            LastTimeVenueDecisionMade = CreationDate;
        }


        ///<summary>
        ///
        /// Primary key in database
        ///
        ///</summary>
        public int UserId { get; set; }

        ///<summary>
        ///
        /// User name of who is logged into machine (e.g., DOMAIN\user)
        ///
        ///</summary>
        [MinLength(3)]
        [MaxLength(255)]
        [Required]
        [Index(IsUnique = true)]
        public String WindowsUsername { get; set; }

        ///<summary>
        ///
        /// User's signature when they decide on a venue in LunchCommand
        ///
        ///</summary>
        [MinLength(3)]
        [MaxLength(255)]
        [Required]
        [Index(IsUnique = true)]
        public String Name { get; set; }

        ///<summary>
        ///
        /// List of restaurants the User has eitehr disliked or likes
        /// Make it virtual so EF can lazy load or proxy this list
        ///
        ///</summary>
        public virtual ICollection<UserVenueChoice> VenueDecisions { get; set; }

        ///<summary>
        ///
        /// List of lunches the User has been a part of.
        /// Make it virtual so EF can lazy load or proxy this list
        ///
        ///</summary>
        public virtual ICollection<LunchUser> LunchesDecided { get; set; }

        ///<summary>
        ///
        /// Timestamp of this user's creation
        ///
        ///</summary>
        [Required]
        public DateTime CreationDate { get; private set; }

        ///<summary>
        ///
        /// Timestamp of when the user did anything in LunchCommand
        ///
        ///</summary>
        [Required]
        public DateTime LastActionTime { get; set; }

        ///<summary>
        ///
        /// Timestamp of when the user decided on a venue
        ///
        ///</summary>
        [Required]
        public DateTime LastTimeVenueDecisionMade { get; set; }

        ///<summary>
        ///Fast little convenience method to get all lunches the user decided to go too
        ///</summary>
        public IEnumerable<Lunch> LunchesEaten {
            get {
                // ToArray runs the query at once; LunchesDecided must be loaded or lazy loadable,
                // since a null collection throws here.
                return LunchesDecided
                    .Where(l => l.Decision) // Users can decide not to go to lunch eventually
                    .Select(l => l.Lunch)
                    .ToArray();
            }
        }

        ///<summary>
        ///Fast little convenience method to get venues the user wants to go to
        ///</summary>
        public IEnumerable<Venue> VenuesPreferring {
            get {
                // A user whose preferences were never loaded gets an empty list rather than an
                // exception.
                if (VenueDecisions == null) return new Venue[]{};
                
                // Deferred query, so it reflects VenueDecisions at the time it is enumerated.
                return VenueDecisions
                    .Where(v => v.Degree == DegreeOfPreference.WantToGo)
                    .Select(v => v.Venue);
            }
        }

        ///<summary>
        ///Fast little convenience method to get venues the user never wants to go to again
        ///</summary>
        public IEnumerable<Venue> VenuesRefusing {
            get
            {
                if (VenueDecisions == null) return new Venue[] { };
                
                return VenueDecisions
                    .Where(v => v.Degree == DegreeOfPreference.WillNotGo)
                    .Select(v => v.Venue);
            }
        }
    }
}
