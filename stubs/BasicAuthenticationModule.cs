// Stand-in for IIS Windows authentication, which Mono does not have: the user name (such as CORP\alice)
// comes from an "Authorization: Basic" header and its password is not checked. A request without one
// gets a 401 challenge, as Windows authentication answers.
using System;
using System.Security.Principal;
using System.Text;
using System.Web;

namespace LunchCommand.Stubs {

    public class BasicAuthenticationModule : IHttpModule {

        public void Init(HttpApplication application) {
            application.AuthenticateRequest += (sender, e) => {
                var context = application.Context;
                var header = context.Request.Headers["Authorization"] ?? "";
                var credentials = header.StartsWith("Basic ") ? Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6))) : "";
                var name = credentials.Split(':')[0];
                if (name.Length > 0) {
                    context.User = new GenericPrincipal(new GenericIdentity(name, "Basic"), new string[0]);
                    return;
                }
                context.Response.StatusCode = 401;
                context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"LunchCommand\"");
                application.CompleteRequest();
            };
        }

        public void Dispose() {
        }
    }
}
