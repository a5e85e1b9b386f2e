// Stand-in for the Windows sign-in of the tools portal's original web server (IIS): the front web server (nginx with
// auth_basic) signs the user in and hands the name on as the REMOTE_USER server variable, which becomes the request's
// user.
using System;
using System.Security.Principal;
using System.Web;

namespace PortalSignIn
{
    public class RemoteUserModule : IHttpModule
    {
        public void Init(HttpApplication application)
        {
            application.AuthenticateRequest += (sender, e) =>
            {
                HttpContext context = ((HttpApplication)sender).Context;
                string user = context.Request.ServerVariables["REMOTE_USER"];
                if (!String.IsNullOrEmpty(user))
                    context.User = new GenericPrincipal(new GenericIdentity(user), new string[0]);
            };
        }

        public void Dispose()
        {
        }
    }
}
