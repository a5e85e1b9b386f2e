/*
 * Declares scenario point flag bits and a spawn-point availability choice.
 */
using System;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Math;
using LORVIVIO.SceneXml;
using LORVIVIO.SceneXml.MapExport;
using LORVIVIO.SceneXml.MapExport.Util;

namespace LORVIVIO.SceneXml.MapExport.Project.GTA5_NG
{
    [Flags]
    public enum CScenarioPointFlags
    {
        None = 0, 
        StationaryReactions = 1 << 0,
        NoSpawn = 1 << 1,
    }

    public enum SpawnPointAvailability
    {
        /// <summary>
        /// kBoth is 0, the default value, then kOnlySp is 1 and kOnlyMp is 2.
        /// </summary>
        kBoth,
        kOnlySp,
        kOnlyMp
    }

} // LORVIVIO.SceneXml.MapExport.Project.GTA5_NG namespace
