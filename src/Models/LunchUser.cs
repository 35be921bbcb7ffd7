namespace LunchCommand.Models {

    ///<summary>
    ///One user's decision on one lunch: true when the user is going.
    ///</summary>
    public class LunchUser {
        public int LunchUserId { get; set; }

        public bool Decision { get; set; }

        public virtual Lunch Lunch { get; set; }

        public virtual User User { get; set; }
    }
}
