using System.Linq;
using System.Reflection;
using System.Web.Configuration;
using System.Web.Mvc;
using System.Web.Routing;
using LunchCommand.Data;
using LunchCommand.Models;
using LunchCommand.Models.Logging;
using WebApplicationBasics.Web;

namespace LunchCommand.Controllers {
    
    ///<summary>
    ///BaseController for LunchCommand.  It initializes what will be repeated in most controllers
    ///for shorthand.  For convenience, it gets Logger (for LunchCommand logging), DatabaseContext (for
    ///a concrete implementation, rethink in future), WebConfigSettings, and the Authenticated LunchUser
    ///
    ///LunchUser from the authenticated web session is created if it doesn't exist in the database.  Username is their AD / NTLM name.
    ///
    ///The other thing we do is lookup the app's version number from the assembly.
    ///</summary>
    public abstract class BaseController : Controller {
        
        protected  BaseController() {}
        
        protected BaseController(bool skipUserCheck) {
            this.skipUserCheck = skipUserCheck;
        }
        
        protected ILogger Logger { get; set;}
        protected User LunchUser { get; set; }        
        protected LunchCommandContext DatabaseContext { get; set; }
        protected WebConfigSettings Settings { get; private set; }
        private bool skipUserCheck; // for views that don't require determining if it's a default user (e.g., user name change)
        
        
        protected override void Initialize(RequestContext context) {
            base.Initialize(context);
            // The context comes from the application instance, so every controller in the request
            // shares it and its tracked changes.
            DatabaseContext = context.HttpContext.ApplicationInstance.AsLcApplication().DatabaseContext;
            Logger = new DatabaseLogger(new LogRepository(DatabaseContext));
            Settings = WebConfigSettings.CreateFrom(WebConfigurationManager.AppSettings);
            
            // this varient of BaseController is designed to be run under Windows auth.
            // just make sure we have a user that maps to the database so relations can be created            
            var userName = context.HttpContext.User.Identity.Name;
            // The first request by an unknown Windows account creates a user whose display name is
            // the account name; OnActionExecuting uses that equality to spot a default name.
            var user = DatabaseContext.Users.Where(u => u.WindowsUsername.Equals(userName)).FirstOrDefault();
            if (user == null)
                user = DatabaseContext.Users.Add(new User() { WindowsUsername = userName, Name = userName});
            else                
                user.LastActionTime = System.DateTime.Now;
            // Saves either the new user or the updated LastActionTime on every request.
            DatabaseContext.SaveChanges();
            LunchUser = user;
            
            // for convenience
            ViewBag.LunchUser = user;
        }

        protected override void OnActionExecuting(ActionExecutingContext filterContext) {
            // do a check for a default user. they should change their name.
            if (!skipUserCheck) {
                // A name still equal to the Windows account means the user never chose one, so
                // every action redirects to the name edit page.
                if (LunchUser.Name.Equals(LunchUser.WindowsUsername)) {
                    filterContext.Result = RedirectToAction("Edit", "Users");
                }
                else {
                    // normal route
                    base.OnActionExecuting(filterContext);
                }
            }

            // Set even when the user is redirected, so every view can show the build version.
            ViewBag.Version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }
    }
}
