using System;
using System.Data.Entity;
using System.Web;
using System.Web.Http;
using System.Web.Mvc;
using System.Web.Routing;
using LunchCommand.Data;

namespace LunchCommand {

    ///<summary>
    ///The application class behind Global.asax. It registers the routes and the database initializer,
    ///and holds the LunchCommandContext that every controller of one request shares.
    ///</summary>
    public class LcApplication : HttpApplication {

        private LunchCommandContext databaseContext;

        /// <summary>
        /// Created on first use in a request and disposed when the request ends.
        /// </summary>
        public LunchCommandContext DatabaseContext {
            get { return databaseContext ?? (databaseContext = new LunchCommandContext()); }
        }

        protected void Application_Start() {
            // The start script names the folder of the database file (|DataDirectory|).
            var dataDirectory = Environment.GetEnvironmentVariable("LUNCHCOMMAND_DATA");
            if (dataDirectory != null)
                AppDomain.CurrentDomain.SetData("DataDirectory", dataDirectory);
            Database.SetInitializer(new LunchCommandContextInitializer());

            GlobalConfiguration.Configure(config => config.Routes.MapHttpRoute("DefaultApi", "api/{controller}/{id}", new { id = RouteParameter.Optional }));
            RouteTable.Routes.MapRoute("Default", "{controller}/{action}/{id}", new { controller = "Home", action = "Index", id = UrlParameter.Optional });
        }

        protected void Application_EndRequest() {
            if (databaseContext != null) {
                databaseContext.Dispose();
                databaseContext = null;
            }
        }
    }
}
