/*
 * Converts two spawn-point boolean attributes into scenario point flags, either as a bitmask or as
 * the names of the set flags joined by " | ". Both methods read the same two attributes with the
 * same defaults and must be kept in step.
 */
using System.Collections.Generic;
using LORVIVIO.SceneXml;
using LORVIVIO.Metadata.Util;

namespace LORVIVIO.SceneXml.MapExport.Project.GTA5
{
    /// <summary>
    /// Handle translation of SpawnPoint flags.
    /// </summary>
    internal static class SpawnPointFlags
    {
        #region Methods

        /// <summary>
        /// Get SpawnPoint flags from an SpawnPoint object, 
        /// </summary>
        internal static CScenarioPointFlags Get(TargetObjectDef obj)
        {
            // With neither attribute true, the result stays None.
            CScenarioPointFlags result = CScenarioPointFlags.None;

            if (obj.GetAttribute<bool>(AttrNames.SPAWNPOINTFLAGS_STATIONARY_REACTIONS, AttrDefaults.SPAWNPOINTFLAGS_STATIONARY_REACTIONS))
            {
                result |= CScenarioPointFlags.StationaryReactions;
            }

            if (obj.GetAttribute<bool>(AttrNames.SPAWNPOINTFLAGS_NO_SPAWN, AttrDefaults.SPAWNPOINTFLAGS_NO_SPAWN))
            {
                result |= CScenarioPointFlags.NoSpawn;
            }
            
            return (result);
        }
        static internal string GetEnumString(TargetObjectDef obj)
        {
            List<string> terms = new List<string>();
            if (obj.GetAttribute<bool>(AttrNames.SPAWNPOINTFLAGS_STATIONARY_REACTIONS, AttrDefaults.SPAWNPOINTFLAGS_STATIONARY_REACTIONS))
                terms.Add(CScenarioPointFlags.StationaryReactions.ToString());
            if (obj.GetAttribute<bool>(AttrNames.SPAWNPOINTFLAGS_NO_SPAWN, AttrDefaults.SPAWNPOINTFLAGS_NO_SPAWN))
                terms.Add(CScenarioPointFlags.NoSpawn.ToString());
            // Names appear in a fixed order, for example "StationaryReactions | NoSpawn" when both
            // are set; with neither set, the result is an empty string.
            return string.Join(" | ", terms);
        }
        
        #endregion // Methods
    }
}
