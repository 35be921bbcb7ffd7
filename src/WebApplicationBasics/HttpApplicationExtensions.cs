using System.Web;
using LunchCommand;

namespace WebApplicationBasics.Web {

    public static class HttpApplicationExtensions {
        /// <summary>
        /// The running application is always the LcApplication of Global.asax.
        /// </summary>
        public static LcApplication AsLcApplication(this HttpApplication application) {
            return (LcApplication)application;
        }
    }
}
