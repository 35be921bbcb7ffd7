using System;
using System.Collections.Specialized;
using System.Globalization;

namespace LunchCommand.Models {
    
    ///<summary>
    ///Settings object models values that are stored in the web.config file of the application.
    ///
    ///It also includes a factory method to make it easy to extract these values straight from
    ///from a NameValueCollection.
    ///</summary>
    public class WebConfigSettings {
        ///<summary>
        ///
        /// For use when calculating times to lunch from each venue
        ///
        ///</summary>
        internal String StartingAddress { get; set; }

        ///<summary>
        ///
        /// When lunch starts to be eaten for the day. Calculations take place with this timecoded into the date.
        ///
        ///</summary>
        internal TimeSpan LunchStartTime { get; set; }

        ///<summary>
        ///
        /// Bing Maps API key
        ///
        ///</summary>
        internal String BingMapsKey { get; set; }

        ///<summary>
        ///
        /// Address of the Bing Maps Routes service
        ///
        ///</summary>
        internal String BingMapsRoutesUrl { get; set; }

        ///<summary>
        ///
        /// Venues are considered neutral if they weren't visited NumberOfDaysBeforeVenuesAreConsideredEquiallyOld
        /// and additional visits incur no bonus.
        ///
        ///</summary>
        internal int NumberOfDaysBeforeVenuesAreConsideredEquiallyOld
        {
            get;
            set;
        }

        ///<summary>
        ///
        /// Random maximum chance that an outlier is selected despite geographic/genre similarity.
        ///
        ///</summary>
        internal double MaximumLikelyhoodOfOutlierBeingPicked
        {
            get;
            set;
        }

        ///<summary>
        ///Factory method to build a Settings objects from a NameValueCollection
        ///</summary>
        public static WebConfigSettings CreateFrom(NameValueCollection settings) {
            // Missing keys fall back to defaults, but a present LunchStartTime that fails to parse
            // throws from TimeSpan.Parse.
            var newSettings = new WebConfigSettings();
            
            newSettings.StartingAddress = settings["StartingAddress"] ?? string.Empty;
            // Absent LunchStartTime means 11:45 in the morning.
            newSettings.LunchStartTime = TimeSpan.Parse(settings["LunchStartTime"] ?? "11:45:00");
            // No fallback here, so BingMapsKey stays null when the key is absent.
            newSettings.BingMapsKey = settings["BingMapsKey"];
            newSettings.BingMapsRoutesUrl = settings["BingMapsRoutesUrl"] ?? "https://dev.virtualearth.net/REST/v1/Routes";
            int intValue;
            double doubleValue;
            
            
            // A missing or non-integer value gives 14 days.
            if (int.TryParse(settings["NumberOfDaysBeforeVenuesAreConsideredEquiallyOld"], out intValue))
                newSettings.NumberOfDaysBeforeVenuesAreConsideredEquiallyOld = intValue;
            else
                newSettings.NumberOfDaysBeforeVenuesAreConsideredEquiallyOld = 14;
                                    
            // Parsed with the invariant culture so "0.25" reads the same on any server locale;
            // anything unparseable gives 0.10, a ten percent chance.
            if (double.TryParse(settings["MaximumLikelyhoodOfOutlierBeingPicked"], NumberStyles.Float, CultureInfo.InvariantCulture, out doubleValue))
                newSettings.MaximumLikelyhoodOfOutlierBeingPicked = doubleValue;
            else
                newSettings.MaximumLikelyhoodOfOutlierBeingPicked = .10;
                        
            return newSettings;
        }
    }
}
