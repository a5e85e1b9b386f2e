// Stands in for xsp4's application host: the site's application domain, set up as Mono's ASP.NET sets up a hosted
// application's, and an HTTP listener in it that hands each request to the ASP.NET runtime.
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Web;
using System.Web.Hosting;

namespace Xsp4
{
    /// <summary>
    /// The site's host, living in the site's application domain.
    /// </summary>
    public sealed class SiteHost : MarshalByRefObject
    {
        private HttpListener m_Listener;

        /// <summary>
        /// Creates the site's application domain (base: the site's folder, assemblies in its bin/, web.config) and
        /// the host in it.
        /// </summary>
        public static SiteHost Create(string root)
        {
            string id = (root.GetHashCode() & 0x7fffffff).ToString("x");
            string dynamicBase = Path.Combine(Path.GetTempPath(), Environment.UserName + "-temp-aspnet-" + id);
            Directory.CreateDirectory(dynamicBase);
            AppDomainSetup setup = new AppDomainSetup()
            {
                ApplicationBase = root,
                ConfigurationFile = Path.Combine(root, "web.config"),
                PrivateBinPath = "bin",
                PrivateBinPathProbe = "*",
                DisallowCodeDownload = true,
                ApplicationName = id,
                DynamicBase = dynamicBase,
                CachePath = dynamicBase,
            };
            AppDomain domain = AppDomain.CreateDomain(id, AppDomain.CurrentDomain.Evidence, setup);
            string rootWithSeparator = root.EndsWith(Path.DirectorySeparatorChar.ToString()) ? root : root + Path.DirectorySeparatorChar;
            domain.SetData(".appDomain", "*");
            domain.SetData(".appPath", rootWithSeparator);
            domain.SetData(".appVPath", "/");
            domain.SetData(".appId", id);
            domain.SetData(".domainId", id);
            domain.SetData(".hostingVirtualPath", "/");
            domain.SetData(".hostingInstallDir", Path.GetDirectoryName(typeof(HttpRuntime).Assembly.CodeBase));
            domain.SetData("DataDirectory", Path.Combine(root, "App_Data"));
            domain.SetData(".:!MonoAspNetHostedApp!:.", "yes");
            MethodInfo setHostingEnvironment = typeof(ApplicationHost).GetMethod("SetHostingEnvironment", BindingFlags.NonPublic | BindingFlags.Static);
            domain.DoCallBack((CrossAppDomainDelegate)Delegate.CreateDelegate(typeof(CrossAppDomainDelegate), setHostingEnvironment));
            return ((SiteHost)domain.CreateInstanceFromAndUnwrap(typeof(SiteHost).Assembly.Location, typeof(SiteHost).FullName));
        }

        public override object InitializeLifetimeService()
        {
            return (null);
        }

        /// <summary>
        /// Listens at the prefix; each request runs on a pool thread.
        /// </summary>
        public void Start(string prefix)
        {
            // Pages are compiled into the domain's dynamic directory.
            Directory.CreateDirectory(AppDomain.CurrentDomain.DynamicDirectory);
            m_Listener = new HttpListener();
            m_Listener.Prefixes.Add(prefix);
            m_Listener.Start();
            m_Listener.BeginGetContext(OnContext, null);
        }

        public void Stop()
        {
            m_Listener.Close();
        }

        private void OnContext(IAsyncResult result)
        {
            HttpListenerContext context;
            try
            {
                context = m_Listener.EndGetContext(result);
            }
            catch (Exception)
            {
                return;     // stopped
            }
            m_Listener.BeginGetContext(OnContext, null);
            HttpRuntime.ProcessRequest(new ListenerWorkerRequest(context));
        }
    }
} // Xsp4 namespace
