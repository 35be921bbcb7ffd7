/*
 * Runs the whole site as a separate process and checks it over HTTP: signing in, naming users,
 * editing and deleting venues, the day's pick with a refused venue, decisions, the status API and
 * the lists. Start launches stubs/start.sh with LUNCHCOMMAND_DATA pointing at a new folder and
 * waits for the site to answer. Each client sends a Basic header so the site sees a CORP user, and
 * every Post first fetches an anti-forgery token, which is why clients keep cookies. After a
 * restart on the same folder the data must still be there, and the database file is finally opened
 * directly to check the venues.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using LunchCommand.Data;
using Xunit;

namespace LunchCommand.Tests {

    /// <summary>
    /// Starts the program with the README's start command, on a throw-away database folder, and walks
    /// the site over HTTP as signed-in users.
    /// </summary>
    public class SiteTests {

        private readonly string dataFolder = Path.Combine(Path.GetTempPath(), "lunchcommand-site-" + Guid.NewGuid()) + "/";

        /// <summary>
        /// Runs bash stubs/start.sh from the folder four levels above the test binaries;
        /// Global.asax reads LUNCHCOMMAND_DATA as the database folder.
        /// </summary>
        private Process Start() {
            var start = new ProcessStartInfo("bash", "stubs/start.sh") { UseShellExecute = false,
                WorkingDirectory = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../..")) };
            start.EnvironmentVariables["LUNCHCOMMAND_DATA"] = dataFolder;
            var server = Process.Start(start);
            // Polls every 500 ms, up to 120 times (about a minute), and a 401 to an
            // unauthenticated request shows the site is up. Connection failures surface from
            // .Result as AggregateException and mean the site is not up yet.
            for (var i = 0; i < 120; i++, Thread.Sleep(500)) {
                try {
                    if (Get(new HttpClient(), "/").StatusCode == HttpStatusCode.Unauthorized)
                        return server;
                }
                catch (AggregateException) {
                }
            }
            throw new TimeoutException("the site did not start");
        }

        private static void Stop(Process server) {
            // Sends kill by process id, then waits for the exit so the next start can use the same
            // port and database file.
            Process.Start("kill", server.Id.ToString()).WaitForExit();
            server.WaitForExit();
        }

        private static HttpClient As(string user) {
            // Redirects are not followed, so tests can read Location; the cookie container keeps
            // the anti-forgery cookie that must come back with the token.
            var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = new CookieContainer() });
            // BasicAuthenticationModule never checks the password x; only the name before the
            // colon counts.
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(@"CORP\" + user + ":x")));
            return client;
        }

        private static HttpResponseMessage Get(HttpClient client, string path) {
            return client.GetAsync("http://127.0.0.1:8080" + path).Result;
        }

        /// <summary>
        /// Posts name=value fields with an anti-forgery token taken from the user's name form.
        /// </summary>
        private static HttpResponseMessage Post(HttpClient client, string path, params string[] fields) {
            // Fields are split at the first '=', so values may contain '='; a Post with no fields,
            // such as a delete, sends only the token.
            var token = Regex.Match(Html(Get(client, "/Users/Edit")), "__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]*)").Groups[1].Value;
            var form = fields.Select(f => f.Split(new[] { '=' }, 2)).Select(f => new KeyValuePair<string, string>(f[0], f[1]))
                .Concat(new[] { new KeyValuePair<string, string>("__RequestVerificationToken", token) });
            return client.PostAsync("http://127.0.0.1:8080" + path, new FormUrlEncodedContent(form)).Result;
        }

        private static string Html(HttpResponseMessage response) {
            return response.Content.ReadAsStringAsync().Result;
        }

        private static string Location(HttpResponseMessage response) {
            return response.Headers.Location.OriginalString;
        }

        [Fact]
        public void WalksTheSiteAsSignedInUsers() {
            var server = Start();
            try {
                var alice = As("user1");
                var bob = As("user2");
                // A user with no saved name is sent to /Users/Edit first, which shows the name
                // taken from the header.
                Assert.Equal("/Users/Edit", Location(Get(alice, "/")));
                Assert.Contains("value=\"user1\"", Html(Get(alice, "/Users/Edit")));
                Assert.Equal("/", Location(Post(bob, "/Users/Edit", @"WindowsUsername=CORP\user2", "Name=Bob")));
                // Alice cannot take the name Bob has already saved.
                Assert.Contains("Name already in use.  Try another", Html(Post(alice, "/Users/Edit", @"WindowsUsername=CORP\user1", "Name=Bob")));
                Assert.Equal("/", Location(Post(alice, "/Users/Edit", @"WindowsUsername=CORP\user1", "Name=Alice")));
                Assert.Contains(">Alice</a>", Html(Get(alice, "/Home/Algorithm")));

                Assert.Equal(15, Regex.Matches(Html(Get(alice, "/Venues/Edit")), "<option").Count);
                // Name Al is too short for MinLength(3), so the form comes back with the error;
                // VenueID -1 asks for a new venue.
                Assert.Contains("minimum length", Html(Post(alice, "/Venues/Edit", "VenueID=-1", "Name=Al", "GenreID=1", "MinWeeksBetweenVisits=1")));
                // Each entry is name|GenreID|address|IsQuick|IsSpecial; the test relies on the
                // five venues getting ids 1 to 5 in this order, so Echo is 5.
                foreach (var venue in new[] { "Alpha|1|200 Main Street|false|false", "Bravo|2|900 Elm Street|true|false",
                    "Charlie|3|50 Oak Street|false|true", "Delta|4|300 Pine Street|false|false", "Echo|5|400 Elm Street|false|false" }) {
                    var v = venue.Split('|');
                    Post(alice, "/Venues/Edit", "VenueID=-1", "Name=" + v[0], "GenreID=" + v[1], "Address=" + v[2], "IsQuick=" + v[3], "IsSpecial=" + v[4], "MinWeeksBetweenVisits=1");
                }
                Assert.Matches("<td>Alpha</td>\\s*<td>Burgers</td>\\s*<td>Never</td>", Html(Get(alice, "/Venues")));
                // Renames venue 5 to Foxtrot; Address is left out of the post.
                Post(alice, "/Venues/Edit/5", "VenueID=5", "Name=Foxtrot", "GenreID=5", "MinWeeksBetweenVisits=1");
                Assert.Contains("<td>Foxtrot</td>", Html(Get(alice, "/Venues")));
                // The delete marks the venue Deleted instead of removing it, as the final count of
                // 5 venues shows, and the list no longer shows it.
                Post(alice, "/Venues/Delete/5");
                Assert.DoesNotContain("Foxtrot", Html(Get(alice, "/Venues")));

                // Alice refuses Delta before the first visit of the home page picks the lunch.
                Post(alice, "/", "Choices[0].VenueID=4", "Choices[0].Degree=WillNotGo");
                // Bob's status call reads the lunch picked by alice's post.
                var status = Html(Get(bob, "/api/LunchStatus"));
                var main = Regex.Match(status, "\"Venue\":\"(\\w+)\"").Groups[1].Value;
                // Charlie is special, Delta refused and Foxtrot deleted, so the main venue is
                // Alpha or Bravo. Bravo is the only quick venue, so it is the quick venue only
                // when Alpha is main; otherwise there is none.
                Assert.Contains(main, new[] { "Alpha", "Bravo" });
                Assert.Contains(main == "Alpha" ? "\"QuickVenue\":\"Bravo\"" : "\"QuickVenue\":null", status);
                // The expected travel text depends on which venue was picked.
                Assert.Contains(main == "Alpha" ? "2 minutes away" : "9 minutes away", Html(Get(alice, "/")));
                Assert.Contains("Going: Alice", Html(Post(alice, "/", "Decision=True")));
                Assert.Contains("Declined: Bob", Html(Post(bob, "/", "Decision=False")));
                // 11:45 is taken as the started site's lunch start time; with alice going and bob
                // not, a started lunch has no consensus.
                var started = DateTime.Now.TimeOfDay >= new TimeSpan(11, 45, 0);
                Assert.Contains(started ? "StartedWithoutConsensus" : "NotStarted", Html(Get(bob, "/api/LunchStatus")));

                // Expects Alice listed with 1 and Bob with 0, matching who decided to go.
                Assert.Matches("Alice</td><td>1</td></tr>\\s*<tr><td>Bob</td><td>0<", Html(Get(alice, "/Users")));
                Assert.Matches("<td>" + main + "</td>[^/]*/td>\\s*<td>Alice</td>", Html(Get(alice, "/Lunches")));
            }
            finally {
                Stop(server);
            }
            // A second start on the same folder must find the saved users, so the existing file is
            // kept rather than created again.
            server = Start();
            try {
                Assert.Contains("<td>Alice</td>", Html(Get(As("user1"), "/Users")));
            }
            finally {
                Stop(server);
            }
            // Points this process at the same folder to open the database file directly.
            AppDomain.CurrentDomain.SetData("DataDirectory", dataFolder);
            using (var db = new LunchCommandContext()) {
                // All five venues remain, with Foxtrot only marked Deleted.
                Assert.Equal(5, db.Venues.Count());
                Assert.True(db.Venues.Single(v => v.Name == "Foxtrot").Deleted);
            }
        }
    }
}
