/*
 * Runs LunchService against a real LunchCommandContext on a fresh SQLite file per test, checking
 * the pick rules, the saving of decisions and preferences, and the status rules. The constructor
 * points DataDirectory at a new temporary folder and forces the database to be created, so each
 * test starts with only what the initializer seeds. Test parallelization is off because
 * DataDirectory is process-wide AppDomain data that each constructor overwrites. Helpers add
 * venues, users and past lunches and save at once; Service builds settings from only a start time
 * and an outlier likelihood.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data.Entity;
using System.IO;
using System.Linq;
using LunchCommand.Data;
using LunchCommand.Models;
using LunchCommand.Models.Logging;
using LunchCommand.Services;
using LunchCommand.ViewModels;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LunchCommand.Tests {

    /// <summary>
    /// LunchService on a real LunchCommandContext over a throw-away SQLite file.
    /// </summary>
    public class LunchServiceTests {

        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder.
        /// </summary>
        public LunchServiceTests() {
            var folder = Path.Combine(Path.GetTempPath(), "lunchcommand-" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            AppDomain.CurrentDomain.SetData("DataDirectory", folder);
            Database.SetInitializer(new LunchCommandContextInitializer());
            // Initialize(true) forces the initializer to run now rather than on the first query.
            using (var db = new LunchCommandContext())
                db.Database.Initialize(true);
        }

        /// <summary>
        /// The defaults put the lunch start at midnight, so the lunch has already started, and set
        /// the outlier likelihood to 0. With that likelihood, Pick always drops venues like the
        /// last lunch's while another is left, which makes picks deterministic when one venue
        /// remains.
        /// </summary>
        private static LunchService Service(LunchCommandContext db, string lunchStartTime = "00:00:00", string outlierLikelyhood = "0") {
            var settings = WebConfigSettings.CreateFrom(new NameValueCollection {
                { "LunchStartTime", lunchStartTime }, { "MaximumLikelyhoodOfOutlierBeingPicked", outlierLikelyhood } });
            return new LunchService(db, settings, new DatabaseLogger(new LogRepository(db)));
        }

        private static Venue AddVenue(LunchCommandContext db, string name, int genreId, Action<Venue> change = null) {
            var venue = new Venue { Name = name, GenreID = genreId };
            change?.Invoke(venue);
            db.Venues.Add(venue);
            db.SaveChanges();
            return venue;
        }

        private static User AddUser(LunchCommandContext db, string name) {
            var user = db.Users.Create();
            user.WindowsUsername = @"CORP\" + name;
            user.Name = name;
            db.Users.Add(user);
            db.SaveChanges();
            return user;
        }

        private static void AddLunch(LunchCommandContext db, Venue venue, int daysAgo) {
            // Only Venue is set, so the venue counts as visited as main venue, not as quick venue;
            // the lunch is at noon, daysAgo days back.
            db.Lunches.Add(new Lunch { Venue = venue, LunchTime = DateTime.Today.AddDays(-daysAgo).AddHours(12) });
            db.SaveChanges();
        }

        [Fact]
        public void PicksTheVenueThatQualifiesAndAQuickVenueNotVisitedAsQuick() {
            using (var db = new LunchCommandContext()) {
                // Fast is the last lunch's venue and so is similar to itself, while Good is not,
                // so with outlier likelihood 0 the main pick is Good. Fast was never visited as
                // quick, so it qualifies as the quick venue.
                AddVenue(db, "Good", 2);
                AddLunch(db, AddVenue(db, "Fast", 3, v => v.IsQuick = true), 3);

                var lunch = Service(db).GenerateViewModel(AddUser(db, "alice")).Lunch;

                Assert.Equal("Good", lunch.Venue.Name);
                Assert.Equal("Fast", lunch.QuickVenue.Name);
            }
            // A second context reads from the file, showing that the lunch and its Info log entry
            // were saved.
            using (var db = new LunchCommandContext()) {
                Assert.NotNull(new LunchRepository(db).FindLunchOfDay(DateTime.Now));
                Assert.Contains(db.LogEntries, e => e.Type == LogEntryType.Info);
            }
        }

        [Fact]
        public void LeavesOutVenuesLikeTheLastLunchUnlessNoOtherIsLeft() {
            using (var db = new LunchCommandContext()) {
                // Both genre-1 venues, Last included, are similar to the last lunch and Other
                // genre is not, so only Other genre remains.
                AddLunch(db, AddVenue(db, "Last", 1), 10);
                AddVenue(db, "Same genre", 1);
                AddVenue(db, "Other genre", 2);

                Assert.Equal("Other genre", Service(db).GenerateViewModel(AddUser(db, "alice")).Lunch.Venue.Name);
            }
        }

        [Fact]
        public void WithEveryVenueRuledOutNothingIsSavedAndAWarningIsLogged() {
            using (var db = new LunchCommandContext()) {
                // Each venue fails one rule: special, open on no day, visited 10 days ago with 2
                // weeks required, deleted, and refused through alice's WillNotGo.
                AddVenue(db, "Special", 1, v => v.IsSpecial = true);
                AddVenue(db, "Closed", 1, v => v.DaysOfWeek = new VenueDaysOfWeek { Monday = false, Tuesday = false, Wednesday = false, Thursday = false, Friday = false, Saturday = false, Sunday = false });
                AddLunch(db, AddVenue(db, "Recent", 1, v => v.MinWeeksBetweenVisits = 2), 10);
                AddVenue(db, "Deleted", 1, v => v.Deleted = true);
                var user = AddUser(db, "alice");
                user.VenueDecisions.Add(new UserVenueChoice { Venue = AddVenue(db, "Refused", 1), Degree = DegreeOfPreference.WillNotGo });
                db.SaveChanges();

                Assert.Null(Service(db).GenerateViewModel(user).Lunch);
                // The only lunch is the past one added above, so nothing was saved for today.
                Assert.Equal(1, db.Lunches.Count());
                Assert.Contains(db.LogEntries, e => e.Type == LogEntryType.Warn);
            }
        }

        [Fact]
        public void StoresTheDecisionAndPreferencesAndChangesThemLater() {
            using (var db = new LunchCommandContext()) {
                var venue = AddVenue(db, "Good", 2);
                var user = AddUser(db, "alice");
                var service = Service(db);
                // Picks today's lunch first, since a decision is only stored when the lunch
                // exists.
                service.GenerateViewModel(user);
                // The second post changes the first decision and choice rather than adding new
                // ones, as the Single checks in a fresh context show.
                foreach (var going in new[] { true, false }) {
                    var model = new LunchCommandViewModel {
                        User = user, Decision = going,
                        Choices = new List<UserVenueChoice> { new UserVenueChoice { VenueID = venue.VenueID, Degree = going ? DegreeOfPreference.WantToGo : DegreeOfPreference.WillNotGo } }
                    };
                    service.RehydrateAndProcessViewModel(ref model);
                    Assert.Equal(going, model.Decision);
                }
            }
            using (var db = new LunchCommandContext()) {
                var user = db.Users.Single();
                Assert.False(user.LunchesDecided.Single().Decision);
                Assert.Equal(DegreeOfPreference.WillNotGo, user.VenueDecisions.Single().Degree);
            }
        }

        [Fact]
        public void StatusFollowsTheStartTimeAndTheDecisions() {
            using (var db = new LunchCommandContext()) {
                // With no lunch and a start time of midnight no one is going, so the status is
                // DidNotHappen; Assert.Empty shows GetStatus picked nothing.
                Assert.Equal(LunchStatus.DidNotHappen, Service(db).GetStatus().Status);
                Assert.Empty(db.Lunches);
                var venue = AddVenue(db, "Good", 2);
                var alice = AddUser(db, "alice");
                var bob = AddUser(db, "bob");
                db.Lunches.Add(new Lunch { Venue = venue, LunchTime = DateTime.Now, Users = new List<LunchUser> { new LunchUser { User = alice, Decision = false } } });
                db.SaveChanges();
                // A start time a fraction of a second before midnight makes the status NotStarted
                // even though alice has decided.
                Assert.Equal(LunchStatus.NotStarted, Service(db, "23:59:59.9999").GetStatus().Status);
                // Past the start time, alice's only decision being false gives DidNotHappen.
                Assert.Equal(LunchStatus.DidNotHappen, Service(db).GetStatus().Status);

                var lunch = db.Lunches.Single();
                lunch.Users.Single().Decision = true;
                db.SaveChanges();
                Assert.Equal(LunchStatus.StartedWithConsensus, Service(db).GetStatus().Status);

                // Bob's refusal next to alice's yes makes a mix, so the status is
                // StartedWithoutConsensus.
                lunch.Users.Add(new LunchUser { User = bob, Decision = false });
                db.SaveChanges();
                var status = Service(db).GetStatus();
                Assert.Equal(LunchStatus.StartedWithoutConsensus, status.Status);
                Assert.Equal("Good", status.Venue);
            }
        }
    }
}
