/*
 * Serves the home page. After the base class has loaded the database context, settings, logger and
 * signed-in user, it builds a LunchService from them. That service makes the view model on GET and
 * processes the posted model on POST.
 */
using System.Web.Mvc;
using LunchCommand.Services;
using LunchCommand.ViewModels;

namespace LunchCommand.Controllers {
    
    ///<summary>
    ///The homepage view of LunchCommand
    ///</summary>
    public class HomeController : BaseController {
        
        private LunchService LunchService { get; set; }
        
        protected override void Initialize(System.Web.Routing.RequestContext context) {
            base.Initialize(context);
            // This must follow base.Initialize, because DatabaseContext, Settings and Logger are
            // only set there.
            LunchService = new LunchService(DatabaseContext, Settings, Logger);
        }
        
        [HttpGet]
        public ActionResult Index() {
            var model = LunchService.GenerateViewModel(LunchUser);
            return View(model); 
        }

        [HttpGet]
        public ActionResult Algorithm() {
            return View();   
        }

        [HttpPost]
        public ActionResult Index([Bind(Exclude="User")] LunchCommandViewModel viewModel) {
            if (ModelState.IsValid) {
                // User is excluded from binding and filled in from the signed-in user, so the
                // posted form never supplies it. The service may replace the model through ref.
                viewModel.User = LunchUser;
                LunchService.RehydrateAndProcessViewModel(ref viewModel);
            }
            return View(viewModel);
        }
    }
}
