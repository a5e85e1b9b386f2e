using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace LORVIVIO.Model.Common
{
    /// <summary>
    /// Finds the streamable stats that a model or DTO type's properties hold.
    /// </summary>
    public static class StreamableStatUtils
    {
        #region Member Data
        /// <summary>
        /// Assemblies whose stat tables have been initialised.
        /// </summary>
        private static readonly ISet<Assembly> s_scannedAssemblies = new HashSet<Assembly>();
        #endregion // Member Data

        #region Public Methods
        /// <summary>
        /// Maps each stat that a property of the type holds (by its [StreamableStat] attribute,
        /// inherited properties included) to that property. The keys are the table definitions
        /// of the stats where a table defines them.
        /// </summary>
        public static IDictionary<StreamableStat, PropertyInfo> GetPropertyInfoLookup(Type type)
        {
            IDictionary<StreamableStat, PropertyInfo> lookup = new Dictionary<StreamableStat, PropertyInfo>();
            foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
            {
                StreamableStat attribute = (StreamableStat)Attribute.GetCustomAttribute(property, typeof(StreamableStat), true);
                if (attribute == null)
                    continue;

                StreamableStat stat = ResolveStat(attribute);
                if (!lookup.ContainsKey(stat))
                    lookup.Add(stat, property);
            }
            return lookup;
        }

        /// <summary>
        /// The stats that the type's properties hold, each once.
        /// </summary>
        public static IEnumerable<StreamableStat> GetValuesAssignedToProperties(Type type)
        {
            return GetPropertyInfoLookup(type).Keys.ToList();
        }
        #endregion // Public Methods

        #region Private Methods
        /// <summary>
        /// The table definition of an attribute's stat, initialising the stat tables of loaded
        /// assemblies not yet seen when the key is unknown; the attribute itself when no table
        /// defines the key.
        /// </summary>
        private static StreamableStat ResolveStat(StreamableStat attribute)
        {
            StreamableStat known = StreamableStat.GetKnownStat(attribute.Guid);
            if (known != null)
                return known;

            InitialiseStatTables();
            return StreamableStat.GetKnownStat(attribute.Guid) ?? attribute;
        }

        /// <summary>
        /// Runs the static initialisers of every type that declares static StreamableStat
        /// fields, so the tables register their stats.
        /// </summary>
        private static void InitialiseStatTables()
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                lock (s_scannedAssemblies)
                {
                    if (!s_scannedAssemblies.Add(assembly))
                        continue;
                }

                // Only this assembly and those built against it can declare stat fields.
                Assembly self = typeof(StreamableStat).Assembly;
                if (assembly != self && !assembly.GetReferencedAssemblies().Any(name => name.Name == self.GetName().Name))
                    continue;

                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException ex)
                {
                    types = ex.Types.Where(t => t != null).ToArray();
                }

                foreach (Type type in types)
                {
                    bool hasStats = type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static)
                        .Any(IsStatField);
                    if (hasStats)
                        RuntimeHelpers.RunClassConstructor(type.TypeHandle);
                }
            }
        }

        /// <summary>
        /// Whether the field holds a stat; a field whose type cannot be loaded here (a WPF type
        /// under Mono) does not.
        /// </summary>
        private static bool IsStatField(FieldInfo field)
        {
            try
            {
                return field.FieldType == typeof(StreamableStat);
            }
            catch (TypeLoadException)
            {
                return false;
            }
        }
        #endregion // Private Methods
    } // StreamableStatUtils
} // LORVIVIO.Model.Common namespace
