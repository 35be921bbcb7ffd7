using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace LunchCommand.ViewModels {

    ///<summary>
    ///What /api/LunchStatus tells other programs about today's lunch.
    ///</summary>
    public class LunchStatusViewModel {
        [JsonConverter(typeof(StringEnumConverter))]
        public LunchStatus Status { get; set; }

        public string Venue { get; set; }

        public string QuickVenue { get; set; }

        public DateTime? LunchTime { get; set; }
    }
}
