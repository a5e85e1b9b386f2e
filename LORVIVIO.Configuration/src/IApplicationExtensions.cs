/*
 * Finds an application's source by exact runtime type or, generically, by assignability with an
 * optional required check.
 */
using System;
using System.Linq;
using LORVIVIO.Configuration.Sources;

namespace LORVIVIO.Configuration
{
    public static class IApplicationExtensions
    {
        /// <summary>
        /// Exact type match: a subclass of type is not found; Sources must be non-null.
        /// </summary>
        public static IApplicationSource GetApplicationSource(this IApplication application, Type type)
        {
            return application.Sources.FirstOrDefault(aps => aps.GetType() == type);
        }

        public static T GetApplicationSource<T>(this IApplication application, bool isRequired = false) where T : class, IApplicationSource
        {
            // First match wins; null Sources yields null rather than throwing unless isRequired.
            T appSource = application.Sources?.FirstOrDefault(aps => aps is T) as T;
            if (isRequired && appSource == null)
            {
                throw new NullReferenceException($"Application source of type {typeof(T).Name} was not found in the Applications Meta file but is required. Please add the required Application Source to the Application Meta file.");
            }
            return appSource;
        }
    }
}
