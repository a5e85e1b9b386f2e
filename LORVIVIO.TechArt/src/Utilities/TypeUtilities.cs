using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace LORVIVIO.TechArt.Utilities
{
    /// <summary>
    /// Reflection helpers.
    /// </summary>
    public static class TypeUtilities
    {
        /// <summary>
        /// Every type in the assemblies that derives from baseType, directly or further down (or,
        /// for an interface, implements it); baseType itself only with includeBaseType. Types that
        /// cannot be loaded are skipped.
        /// </summary>
        public static IEnumerable<Type> GetSubClassesOf(Type baseType, bool includeBaseType, params Assembly[] assemblies)
        {
            List<Type> result = new List<Type>();
            foreach (Assembly assembly in assemblies)
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException ex)
                {
                    types = ex.Types.Where(t => t != null).ToArray();
                }
                catch (Exception)
                {
                    continue;
                }

                foreach (Type type in types)
                {
                    try
                    {
                        if (type == baseType ? includeBaseType : baseType.IsAssignableFrom(type))
                        {
                            result.Add(type);
                        }
                    }
                    catch (Exception ex) when (ex is TypeLoadException || ex is System.IO.IOException)
                    {
                        // A type whose members need an assembly that can't be loaded is not a
                        // candidate.
                    }
                }
            }
            return result;
        }
    }
}
