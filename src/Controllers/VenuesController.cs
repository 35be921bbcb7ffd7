/*
 * Serves the venue list, create/edit and delete pages through the DatabaseContext inherited from
 * BaseController. GET Edit builds a VenueViewModel and a genre dropdown in ViewBag.GenreID. POST
 * Edit copies the model onto an existing or new Venue and saves it. Deletion is a GET confirmation
 * page followed by a POST that only sets the venue's Deleted flag.
 */
using LunchCommand.Models;
using LunchCommand.ViewModels;
using System.Linq;
using System.Net;
using System.Web.Mvc;

namespace LunchCommand.Controllers
{
    public class VenuesController : BaseController
    {
        public ActionResult Index()
        {
            return View(DatabaseContext.ActiveVenues.ToList());
        }

        public ActionResult Edit(int? id)
        {
            if (id != null)
            {
                var venue = DatabaseContext.Venues.Find(id);
                if (venue == null)
                {
                    return HttpNotFound();
                }

                ViewBag.GenreID = new SelectList(DatabaseContext.Genres, "GenreID", "Name", venue.GenreID);
                return View(new VenueViewModel(venue));
            }
            else
            {
                ViewBag.GenreID = new SelectList(DatabaseContext.Genres, "GenreID", "Name");
                // The VenueID of -1 marks a venue that is not yet stored, because POST Edit treats
                // any negative id as a request to create one.
                return View(new VenueViewModel(new Venue()) { VenueID = -1 });
            }
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit(VenueViewModel venueModel)
        {
            if (ModelState.IsValid)
            {
                // An id of zero or more edits the stored row. A negative id, such as the -1 set by
                // GET Edit, creates a new Venue with CreatedBy set to the current LunchUser.
                if (venueModel.VenueID >= 0)
                {
                    var venue = DatabaseContext.Venues.Find(venueModel.VenueID);
                    venueModel.UpdateModel(venue);
                }
                else
                {
                    var venue = new Venue()
                    {
                        CreatedBy = LunchUser
                    };
                    venueModel.UpdateModel(venue);
                    DatabaseContext.Venues.Add(venue);
                }

                DatabaseContext.SaveChanges();
                return RedirectToAction("Index");
            }

            // The view needs the dropdown again after a failed validation because ViewBag does not
            // carry over from the GET, so it is rebuilt here with the submitted genre preselected.
            ViewBag.GenreID = new SelectList(DatabaseContext.Genres, "GenreID", "Name", venueModel.GenreID);
            return View(venueModel);
        }

        public ActionResult Delete(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }

            Venue venue = DatabaseContext.Venues.Find(id);
            if (venue == null)
            {
                return HttpNotFound();
            }

            return View(venue);
        }

        [HttpPost, ActionName("Delete")]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteConfirmed(int id)
        {
            var venue = DatabaseContext.Venues.Find(id);
            // This is a soft delete: the row stays in the table with Deleted set, and no Remove
            // call is made.
            venue.Deleted = true;
            DatabaseContext.SaveChanges();
            return RedirectToAction("Index");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The controller disposes the shared context when it is disposed itself.
                DatabaseContext.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
