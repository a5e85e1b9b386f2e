// Stands in for ASP.NET MVC's action attributes (HttpGet, HttpPost, AllowAnonymous, OutputCache,
// ValidateAntiForgeryToken). They only mark actions: nothing here dispatches requests.
namespace System.Web.Mvc
{
    /// <summary>The action answers only the verb named.</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public sealed class HttpGetAttribute : Attribute
    {
    }

    /// <summary>The action answers only the verb named.</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public sealed class HttpPostAttribute : Attribute
    {
    }

    /// <summary>The action skips authorisation.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public sealed class AllowAnonymousAttribute : Attribute
    {
    }

    /// <summary>The action's output is cached under the named cache profile.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public class OutputCacheAttribute : Attribute
    {
        public string CacheProfile { get; set; }
    }

    /// <summary>A posted form must carry the anti-forgery token.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public sealed class ValidateAntiForgeryTokenAttribute : Attribute
    {
    }
}
