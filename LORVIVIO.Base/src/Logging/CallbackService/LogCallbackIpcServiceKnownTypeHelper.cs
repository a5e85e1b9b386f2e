/*
 * Builds the known-type list for the log callback contract by scanning every assembly loaded in
 * the current AppDomain. The list holds every type assignable to MessageCode, plus LogMessage. The
 * scan runs on each call, so only assemblies already loaded at that moment contribute, and the
 * result depends on load order.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Base.Logging.Model;

namespace LORVIVIO.Base.Logging.CallbackService
{
    /// <summary>
    /// Provides support to return derived know type Log Messages.
    /// </summary>
    /// <remarks>
    /// http://msdn.microsoft.com/en-us/library/system.servicemodel.servicecontractattribute(v=vs.110).aspx
    /// </remarks>
    public static class LogCallbackIpcServiceKnownTypeHelper
    {
        /// <summary>
        /// Gets the derived known log message types from the assembly.
        /// </summary>
        /// <returns>The derived log message types.</returns>
        public static IEnumerable<Type> GetLogCallbackServiceKnownTypes(ICustomAttributeProvider provider)
        {
            // IsAssignableFrom includes MessageCode itself as well as abstract and intermediate
            // subclasses.
            IEnumerable<Type> derivedTypes = GetDerivedTypes(typeof(MessageCode));
            ICollection<Type> otherTypes = new[] { typeof(LogMessage) };

            // Union drops duplicates, so LogMessage appears once even if the scan has already
            // found it.
            return derivedTypes.Union(otherTypes);
        }

        private static IEnumerable<Type> GetDerivedTypes(Type type)
        {
            // Takes a snapshot of the assemblies loaded at this moment; assemblies loaded later
            // are not seen until the next call.
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            List<Type> typesFound = new List<Type>();

            foreach (Assembly assembly in assemblies)
            {
                // Because the whole GetTypes call fails, even the loadable types of such an
                // assembly are lost; any other exception propagates to the caller.
                try
                {
                    // Some assemblies may throw a ReflectionTypeLoadException when calling GetTypes due to
                    // some of its dependencies not being available. Such assemblies are skipped.
                    typesFound.AddRange(assembly.GetTypes().Where(item => (type.IsAssignableFrom(item))));
                }
                catch (ReflectionTypeLoadException)
                {}
            }

            return typesFound;
        }
    }
}
