using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Model.Map;

namespace LORVIVIO.SceneXml.MapExport.Project.GTA5_NG
{
    /// <summary>
    /// Spawn point flags; reads scenario point flags from object attributes.
    /// </summary>
    internal static class SpawnPointFlags
    {
        #region Methods
        /// <summary>
        /// Create the scenario point flags for a specified object.
        /// </summary>
        /// <param name="obj"></param>
        internal static CScenarioPointFlags Get(TargetObjectDef obj)
        {
            // Only these two attributes are read; other scenario flags always stay clear.
            CScenarioPointFlags flags = CScenarioPointFlags.None;

            // Parse the flag bits from the custom attributes.
            if (obj.GetAttribute<bool>(AttrNames.SPAWNPOINTFLAGS_STATIONARY_REACTIONS, 
                AttrDefaults.SPAWNPOINTFLAGS_STATIONARY_REACTIONS))
            {
                flags |= CScenarioPointFlags.StationaryReactions;
            }
            if (obj.GetAttribute<bool>(AttrNames.SPAWNPOINTFLAGS_NO_SPAWN,
                AttrDefaults.SPAWNPOINTFLAGS_NO_SPAWN))
            {
                flags |= CScenarioPointFlags.NoSpawn;
            }
            return (flags);
        }

        /// <summary>
        /// Create the scenario point flags for a specified object as a
        /// " | " separated string of flag names.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        internal static String GetEnumString(TargetObjectDef obj)
        {
            // Must check the same attributes as Get so the string and the numeric flags agree.
            List<String> flags = new List<string>();

            // Parse the flag bits from the custom attributes.
            if (obj.GetAttribute<bool>(AttrNames.SPAWNPOINTFLAGS_STATIONARY_REACTIONS,
                AttrDefaults.SPAWNPOINTFLAGS_STATIONARY_REACTIONS))
            {
                flags.Add(CScenarioPointFlags.StationaryReactions.ToString());
            }
            if (obj.GetAttribute<bool>(AttrNames.SPAWNPOINTFLAGS_NO_SPAWN,
                AttrDefaults.SPAWNPOINTFLAGS_NO_SPAWN))
            {
                flags.Add(CScenarioPointFlags.NoSpawn.ToString());
            }
            // With no flags set the result is an empty string, not "None".
            return (String.Join(" | ", flags));
        }
        #endregion // Methods
    }
}
