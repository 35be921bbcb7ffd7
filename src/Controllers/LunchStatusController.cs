/*
 * Returns the lunch status as a Web API response. Because it derives from ApiController rather
 * than BaseController, it sets up its own database context, settings and logger, and does no user
 * lookup or default-name redirect. Each GET builds a LunchService and serializes its GetStatus
 * result.
 */
using System.Net.Http;
using System.Web;
using System.Web.Http;
using System.Web.Http.Description;
using System.Web.Configuration;
using LunchCommand.Data;
using LunchCommand.Models;
using LunchCommand.Models.Logging;
using LunchCommand.Services;
using LunchCommand.ViewModels;
using WebApplicationBasics.Web;

namespace LunchCommand.Controllers {
    
    // just a quick init method since we don't derive from base controller.
    public class LunchStatusController : ApiController {

        private LunchCommandContext databaseContext;
        private WebConfigSettings settings;
        private ILogger logger;
        
        protected override void Initialize(System.Web.Http.Controllers.HttpControllerContext controllerContext) {
            base.Initialize(controllerContext);
            // The context is read from the same application-instance property that BaseController
            // uses.
            databaseContext = HttpContext.Current.ApplicationInstance.AsLcApplication().DatabaseContext;
            settings = WebConfigSettings.CreateFrom(WebConfigurationManager.AppSettings);
            logger = new DatabaseLogger(new LogRepository(databaseContext));
        }
        
        [ResponseType(typeof(LunchStatusViewModel))]
        public HttpResponseMessage Get() {
            
            var service = new LunchService(databaseContext, settings, logger);
            var status = service.GetStatus();
            
            return Request.CreateResponse<LunchStatusViewModel>(status);
        }
    }
}
