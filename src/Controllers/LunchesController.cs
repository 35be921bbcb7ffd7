/*
 * Lists every stored lunch, newest LunchTime first, loaded into an array before the view renders.
 */
using System.Linq;
using System.Web.Mvc;
using LunchCommand.Models;

namespace LunchCommand.Controllers {
    public class LunchesController : BaseController {

        public ActionResult Index() {
            var lunches = DatabaseContext.Lunches.OrderByDescending(l => l.LunchTime).ToArray();
            return View(lunches);
        }
    }
}
