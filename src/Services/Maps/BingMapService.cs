/*
 * Gets the driving time between two addresses from a Bing Maps Routes endpoint, returning null
 * instead of throwing.
 */
using System;
using System.Net;
using Newtonsoft.Json.Linq;

namespace LunchCommand.Services.Maps {

    ///<summary>
    ///Asks the Bing Maps Routes service for the driving time between two addresses.
    ///</summary>
    public class BingMapService : IMapService {

        private string RoutesUrl { get; set; }
        private string Key { get; set; }

        public BingMapService(string routesUrl, string key) {
            RoutesUrl = routesUrl;
            Key = key;
        }

        public TimeSpan? GetTravelTime(string startAddress, string endAddress) {
            try {
                using (var client = new WebClient()) {
                    // Both addresses and the key are escaped into the query string; the time is
                    // read from the first resource of the first resource set.
                    var url = string.Format("{0}?wayPoint.1={1}&wayPoint.2={2}&travelMode=Driving&key={3}", RoutesUrl,
                        Uri.EscapeDataString(startAddress), Uri.EscapeDataString(endAddress), Uri.EscapeDataString(Key));
                    var route = JObject.Parse(client.DownloadString(url))["resourceSets"][0]["resources"][0];
                    // travelDuration is in seconds
                    return TimeSpan.FromSeconds((double)route["travelDuration"]);
                }
            }
            catch (Exception) {
                // Any failure, such as a network error, an unexpected reply or a null address,
                // gives null, which LunchService caches like any other result.
                return null;
            }
        }
    }
}
