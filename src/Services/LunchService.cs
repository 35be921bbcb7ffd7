/*
 * Chooses each day's lunch venue and quick venue at random, and turns the stored lunch, decisions
 * and venue preferences into the home page and status view models. GenerateViewModel looks up
 * today's Lunch through LunchRepository. On the first call of a day it runs PickLunch, which calls
 * Pick once for the main venue and once for the quick venue and saves the result.
 * RehydrateAndProcessViewModel writes a user's posted decision and preferences in one SaveChanges
 * and then rebuilds the model through GenerateViewModel, so preferences posted before the day's
 * first pick already shape it. GetStatus only reads, and travel times come from the map service
 * through a static cache shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LunchCommand.Data;
using LunchCommand.Models;
using LunchCommand.Models.Logging;
using LunchCommand.Services.Maps;
using LunchCommand.ViewModels;

namespace LunchCommand.Services {

    ///<summary>
    ///Picks the lunch of the day and builds what the home page and /api/LunchStatus show.
    ///</summary>
    public class LunchService {

        // Kept across requests: one travel time per venue, looked up again when obtained before today.
        private static readonly Dictionary<int, VenueTravelTime> TravelTimes = new Dictionary<int, VenueTravelTime>();

        /// <summary>
        /// One generator per service instance; Pick draws both the outlier roll and the weighted
        /// choice from it.
        /// </summary>
        private readonly Random random = new Random();

        private LunchCommandContext Context { get; set; }
        private WebConfigSettings Settings { get; set; }
        private ILogger Logger { get; set; }
        private LunchRepository Repository { get; set; }
        private IMapService MapService { get; set; }

        public LunchService(LunchCommandContext context, WebConfigSettings settings, ILogger logger) {
            Context = context;
            Settings = settings;
            Logger = logger;
            Repository = new LunchRepository(context);
            // The map service is always Bing here, built from the configured routes URL and key.
            MapService = new BingMapService(settings.BingMapsRoutesUrl, settings.BingMapsKey);
        }

        /// <summary>
        /// The first call of the day picks and saves today's lunch.
        /// </summary>
        public LunchCommandViewModel GenerateViewModel(User user) {
            // When no venue qualifies, PickLunch returns null without saving, so the next call of
            // the day tries again.
            var lunch = Repository.FindLunchOfDay(DateTime.Today) ?? PickLunch();
            // Choices has one entry per active venue: the user's stored choice for that venue, or
            // an unsaved default of WillGo when there is none.
            var model = new LunchCommandViewModel {
                User = user,
                Lunch = lunch,
                Status = GetStatus().Status,
                Choices = Context.ActiveVenues.ToList().Select(v => user.VenueDecisions.FirstOrDefault(c => c.VenueID == v.VenueID)
                    ?? new UserVenueChoice { VenueID = v.VenueID, Venue = v, Degree = DegreeOfPreference.WillGo }).ToList()
            };
            // With no lunch, Decision and both travel times stay null.
            if (lunch != null) {
                var lunchUser = lunch.Users.FirstOrDefault(l => l.User.UserId == user.UserId);
                // Null when the user has not decided on today's lunch yet.
                model.Decision = lunchUser?.Decision;
                model.TravelTime = GetTravelTime(lunch.Venue);
                // QuickVenue may be null; GetTravelTime then gives null without a lookup.
                model.QuickTravelTime = GetTravelTime(lunch.QuickVenue);
            }
            return model;
        }

        /// <summary>
        /// Stores the posted decision and preferences of viewModel.User, then replaces the view model
        /// with a fresh one.
        /// </summary>
        public void RehydrateAndProcessViewModel(ref LunchCommandViewModel viewModel) {
            var user = viewModel.User;
            // A decision is stored only when today's lunch already exists; with no lunch it is
            // dropped, while the preferences below are still saved.
            var lunch = Repository.FindLunchOfDay(DateTime.Today);
            if (lunch != null && viewModel.Decision.HasValue) {
                var lunchUser = lunch.Users.FirstOrDefault(l => l.User.UserId == user.UserId);
                if (lunchUser == null)
                    lunch.Users.Add(new LunchUser { User = user, Decision = viewModel.Decision.Value });
                else
                    lunchUser.Decision = viewModel.Decision.Value;
            }
            // A null Choices list stores nothing; each posted choice updates the stored one with
            // the same VenueID or is added as a new one.
            foreach (var choice in viewModel.Choices ?? new List<UserVenueChoice>()) {
                var stored = user.VenueDecisions.FirstOrDefault(c => c.VenueID == choice.VenueID);
                if (stored == null)
                    user.VenueDecisions.Add(new UserVenueChoice { VenueID = choice.VenueID, Degree = choice.Degree });
                else
                    stored.Degree = choice.Degree;
            }
            // Set on every post, even one that changes no choice.
            user.LastTimeVenueDecisionMade = DateTime.Now;
            Context.SaveChanges();
            // Replaces the caller's model through ref; if no lunch existed yet, this call picks it
            // with the preferences just saved already counted.
            viewModel = GenerateViewModel(user);
        }

        /// <summary>
        /// Reads only: never picks or saves a lunch.
        /// </summary>
        public LunchStatusViewModel GetStatus() {
            var now = DateTime.Now;
            // Only reads the lunch and never calls PickLunch, so before the day's first pick the
            // status names no venue.
            var lunch = Repository.FindLunchOfDay(now);
            var decisions = lunch == null ? new LunchUser[0] : lunch.Users.ToArray();
            var status = new LunchStatusViewModel {
                Venue = lunch?.Venue.Name,
                QuickVenue = lunch?.QuickVenue?.Name,
                LunchTime = lunch?.LunchTime
            };
            // The checks run in order, so before the start time the status is NotStarted whatever
            // the decisions. After it, no one going (also with no lunch or no decisions) gives
            // DidNotHappen, everyone going gives StartedWithConsensus, and a mix, such as alice
            // going and bob not, gives StartedWithoutConsensus.
            if (now < DateTime.Today + Settings.LunchStartTime)
                status.Status = LunchStatus.NotStarted;
            else if (!decisions.Any(d => d.Decision))
                status.Status = LunchStatus.DidNotHappen;
            else if (decisions.All(d => d.Decision))
                status.Status = LunchStatus.StartedWithConsensus;
            else
                status.Status = LunchStatus.StartedWithoutConsensus;
            return status;
        }

        private Lunch PickLunch() {
            var today = DateTime.Today;
            // The most recent lunch before today, which Pick uses to avoid a similar venue; null
            // when there has never been a lunch.
            var last = Context.Lunches.Where(l => l.LunchTime < today).OrderByDescending(l => l.LunchTime).FirstOrDefault();
            var users = Context.Users.ToList();
            var venues = Context.ActiveVenues.ToList();
            // The main venue is drawn from all active venues, judged by their visits as main
            // venue.
            var main = Pick(venues, false, last, users);
            // Nothing is saved when no venue qualifies, so a later call of the day can pick again.
            if (main == null) {
                Logger.Log(LogEntryType.Warn, "No venue qualifies for lunch today.");
                return null;
            }
            var lunch = Context.Lunches.Create();
            // Today's date plus the configured start time; a start time of 12:00 gives noon today.
            lunch.LunchTime = today + Settings.LunchStartTime;
            lunch.Venue = main;
            // The quick venue comes only from quick venues other than the main one, judged by
            // their visits as quick venue. It may be null, and the lunch is saved anyway.
            lunch.QuickVenue = Pick(venues.Where(v => v.IsQuick && !v.Equals(main)), true, last, users);
            Repository.Save(lunch);
            Logger.Log(LogEntryType.Info, string.Format("Picked {0} for lunch and {1} as quick venue.", main.Name, lunch.QuickVenue?.Name ?? "no venue"));
            return lunch;
        }

        /// <summary>
        /// A random pick among the venues that qualify, weighted by age and by how many users want to go.
        /// </summary>
        private Venue Pick(IEnumerable<Venue> venues, bool asQuick, Lunch last, List<User> users) {
            var today = DateTime.Today;
            var oldest = Settings.NumberOfDaysBeforeVenuesAreConsideredEquiallyOld;
            // Refusals and preferences of every user are flattened, so a venue wanted by two users
            // appears twice in wanted.
            var refused = users.SelectMany(u => u.VenuesRefusing).ToList();
            var wanted = users.SelectMany(u => u.VenuesPreferring).ToList();
            // A venue qualifies when it is not special, opens on today's weekday, is refused by no
            // user and was last visited (as main or as quick, per asQuick) before today minus (7 ×
            // MinWeeksBetweenVisits − 1) days. With 2 weeks the visit must be before today − 13
            // days, so a visit 10 days ago rules the venue out; with 0 weeks any visit before
            // tomorrow passes.
            var candidates = venues.Where(v => {
                var lastVisit = asQuick ? v.LastVisitedAsQuick : v.LastVisited;
                return !v.IsSpecial && v.DaysOfWeek.CanGoOnDay(today.DayOfWeek) && !refused.Contains(v)
                    && (lastVisit == null || lastVisit < today.AddDays(1 - 7 * v.MinWeeksBetweenVisits));
            }).ToList();

            // Variety: venues like the last lunch's (same genre, or travel times within 5 minutes)
            // drop out unless the roll lets an outlier through.
            var lastVenue = last?.Venue;
            // Null when there was no last lunch or its time could not be obtained; then only the
            // genre counts.
            var lastTravel = GetTravelTime(lastVenue);
            // A venue counts as similar to the last lunch's venue, that venue included, when it
            // has the same GenreID or, when both travel times are known, they differ by at most 5
            // minutes either way.
            Func<Venue, bool> similar = v => {
                if (lastVenue == null) return false;
                if (v.GenreID == lastVenue.GenreID) return true;
                var travel = lastTravel.HasValue ? GetTravelTime(v) : null;
                return travel.HasValue && (travel.Value - lastTravel.Value).Duration() <= TimeSpan.FromMinutes(5);
            };
            // Similar venues are dropped when the roll is at least
            // MaximumLikelyhoodOfOutlierBeingPicked and a dissimilar venue exists: with 0 they are
            // always dropped, with 1 never. If every candidate is similar, they all stay.
            if (random.NextDouble() >= Settings.MaximumLikelyhoodOfOutlierBeingPicked && candidates.Any(v => !similar(v)))
                candidates = candidates.Where(v => !similar(v)).ToList();

            var never = today.AddDays(-oldest);
            // Weight = (days since last visit, capped at the configured oldest, plus 1) × (1 +
            // users wanting it). With a cap of 30, a venue last visited 10 days ago and wanted by
            // 2 users weighs 11 × 3 = 33, while one visited 40 days ago and wanted by none weighs
            // 31 × 1 = 31.
            var weights = candidates.Select(v => (Math.Min(v.GetDaysSinceLastVisit(asQuick, never), oldest) + 1) * (1 + wanted.Count(w => w.Equals(v)))).ToList();
            // The roll falls in [0, total weight). Weights are subtracted in candidate order, and
            // the first venue that takes the roll below zero wins, so each is picked with
            // probability weight / total.
            var roll = random.NextDouble() * weights.Sum();
            for (int i = 0; i < candidates.Count; i++) {
                roll -= weights[i];
                if (roll < 0)
                    return candidates[i];
            }
            // Reached when no candidate is left, since the loop then does not run.
            return null;
        }

        private TimeSpan? GetTravelTime(Venue venue) {
            if (venue == null)
                return null;
            // The cache is static and shared by concurrent requests, hence the lock; the map
            // lookup runs inside it, so other lookups wait for it.
            lock (TravelTimes) {
                VenueTravelTime travelTime;
                // An entry is looked up again once it was obtained before today's midnight, so
                // each venue is asked about once a day per process. A null result from a failed
                // lookup is cached too until then.
                if (!TravelTimes.TryGetValue(venue.VenueID, out travelTime) || travelTime.Obtained < DateTime.Today) {
                    travelTime = new VenueTravelTime { Obtained = DateTime.Now, TravelTime = MapService.GetTravelTime(Settings.StartingAddress, venue.Address) };
                    TravelTimes[venue.VenueID] = travelTime;
                }
                return travelTime.TravelTime;
            }
        }
    }
}
