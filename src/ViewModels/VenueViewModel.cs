/*
 * Carries a venue's editable fields between the edit form and the Venue entity: one constructor
 * copies them in from a venue, and UpdateModel copies them back.
 */
using System.ComponentModel.DataAnnotations;
using LunchCommand.Models;

namespace LunchCommand.ViewModels {

    ///<summary>
    ///The venue edit form, with the same rules as Venue. A negative VenueID means a new venue.
    ///</summary>
    public class VenueViewModel {

        /// <summary>
        /// Used for a new form, so that it starts with a non-null DaysOfWeek.
        /// </summary>
        public VenueViewModel() {
            DaysOfWeek = new VenueDaysOfWeek();
        }

        public VenueViewModel(Venue venue) {
            VenueID = venue.VenueID;
            Name = venue.Name;
            Description = venue.Description;
            Address = venue.Address;
            GenreID = venue.GenreID;
            IsQuick = venue.IsQuick;
            IsSpecial = venue.IsSpecial;
            MinWeeksBetweenVisits = venue.MinWeeksBetweenVisits;
            DaysOfWeek = venue.DaysOfWeek;
        }

        public int VenueID { get; set; }

        /// <summary>
        /// A name of 2 characters, such as "Al", fails MinLength(3).
        /// </summary>
        [MaxLength(50), MinLength(3)]
        [Required]
        public string Name { get; set; }

        /// <summary>
        /// MinLength accepts null, so Description and Address are optional but must have 10 to 1000
        /// characters when given.
        /// </summary>
        [MaxLength(1000), MinLength(10)]
        public string Description { get; set; }

        [MaxLength(1000), MinLength(10)]
        public string Address { get; set; }

        public int GenreID { get; set; }

        public bool IsQuick { get; set; }

        public bool IsSpecial { get; set; }

        [Required]
        public int MinWeeksBetweenVisits { get; set; }

        public VenueDaysOfWeek DaysOfWeek { get; set; }

        /// <summary>
        /// Copies every field but VenueID, so the form never changes which venue it edits; an
        /// Address left out of the post becomes null on the venue.
        /// </summary>
        public void UpdateModel(Venue venue) {
            venue.Name = Name;
            venue.Description = Description;
            venue.Address = Address;
            venue.GenreID = GenreID;
            venue.IsQuick = IsQuick;
            venue.IsSpecial = IsSpecial;
            venue.MinWeeksBetweenVisits = MinWeeksBetweenVisits;
            venue.DaysOfWeek = DaysOfWeek;
        }
    }
}
