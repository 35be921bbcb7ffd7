using System;
using System.Collections.Generic;

namespace LunchCommand.Models {

    ///<summary>
    ///The lunch of one day: its main venue, its quick venue and who decided to go.
    ///</summary>
    public class Lunch {
        public int LunchId { get; set; }

        public DateTime LunchTime { get; set; }

        public virtual Venue Venue { get; set; }

        public virtual Venue QuickVenue { get; set; }

        public virtual ICollection<LunchUser> Users { get; set; }
    }
}
