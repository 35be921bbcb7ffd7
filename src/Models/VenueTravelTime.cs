using System;

namespace LunchCommand.Models {
    
    ///<summary>
    ///
    /// Hold a reference to the travel time from the base address to each venue
    /// 
    ///</summary>
    public class VenueTravelTime {
        
        /// <summary>
        /// Local time at which TravelTime was looked up.
        /// </summary>
        public DateTime Obtained { get; set; }        
        /// <summary>
        /// Null when no travel time is known.
        /// </summary>
        public TimeSpan? TravelTime { get; set; }
    }
}
