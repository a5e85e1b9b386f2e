// Stands in for ASP.NET MVC 4's System.Web.Mvc.AllowAnonymousAttribute, which MVC 3 (the version Mono serves) lacks.
using System;

namespace LORVIVIO.ToolsPortal.Controllers
{
    /// <summary>
    /// Marks an action open to users who have not logged in. It only marks: the actions check their automation
    /// service view's AllowAnonymous themselves, and the site registers no authorization filter that reads it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public sealed class AllowAnonymousAttribute : Attribute
    {
    }
} // LORVIVIO.ToolsPortal.Controllers namespace
