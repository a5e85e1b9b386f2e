/*
 * Defines two independent bit-flag sets for container IMAP data: one for how a container is
 * streamed or parented, one for the kinds of content it holds.
 */
using System;
using LORVIVIO.SceneXml.MapExport.Util;
using LORVIVIO.SceneXml.MapExport.Framework;

namespace LORVIVIO.SceneXml.MapExport.Framework
{
    /// <summary>
    /// Container IMAP Flags
    /// </summary>
    [FlagsAttribute]
    public enum IMAP_eFlags
    {
        F_MANUAL_STREAM_ONLY    = (1 << 0),
        F_IS_PARENT             = (1 << 1)
    }

    /// <summary>
    /// Container IMAP Content Flags
    /// </summary>
    [Flags]
    public enum IMAP_eContentFlags
    {
        /// <summary>
        /// Each content flag is one bit, from 1 up to 1024, so they combine with OR; for example
        /// CF_LOD | CF_MLO is 2 + 8 = 10.
        /// </summary>
        CF_HIGHDETAIL           = (1 << 0),
        CF_LOD                  = (1 << 1),
        CF_CONTAINERLOD         = (1 << 2),
        CF_MLO                  = (1 << 3),
        CF_BLOCKINFO            = (1 << 4),
        CF_OCCLUDER             = (1 << 5),
        CF_ENTITIES_USING_PHYSICS = (1 << 6),
        CF_LOD_LIGHTS           = (1 << 7),
        CF_DSITANT_LOD_LIGHTS   = (1 << 8),
        CF_ENTITIES_CRITICAL    = (1 << 9),
        CF_INSTANCED_ENTITIES   = (1 << 10)
    }

} // LORVIVIO.SceneXml.MapExport.Framework namespace
