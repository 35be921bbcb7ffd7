namespace LunchCommand.Models {

    ///<summary>
    ///How much one user wants to go to one venue.
    ///</summary>
    public class UserVenueChoice {
        public int UserVenueChoiceId { get; set; }

        public DegreeOfPreference Degree { get; set; }

        public int VenueID { get; set; }

        public virtual Venue Venue { get; set; }

        public virtual User User { get; set; }
    }
}
