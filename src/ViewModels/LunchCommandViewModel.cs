using System;
using System.Collections.Generic;
using LunchCommand.Models;

namespace LunchCommand.ViewModels {

    ///<summary>
    ///The home page: today's lunch, its status, and the user's decision and preferences.
    ///</summary>
    public class LunchCommandViewModel {
        public User User { get; set; }

        /// <summary>
        /// Null when no venue could be picked today.
        /// </summary>
        public Lunch Lunch { get; set; }

        public LunchStatus Status { get; set; }

        /// <summary>
        /// True when going, false when not going, null when not decided yet.
        /// </summary>
        public bool? Decision { get; set; }

        public TimeSpan? TravelTime { get; set; }

        public TimeSpan? QuickTravelTime { get; set; }

        /// <summary>
        /// One per active venue.
        /// </summary>
        public List<UserVenueChoice> Choices { get; set; }
    }
}
