using System;
using LORVIVIO.Base.Attributes;

namespace LORVIVIO.TELLAVO
{
    /// <summary>
    /// Type of user generated content.
    /// </summary>
    public enum UGCContentType
    {
        /// <summary>
        /// The RuntimeName string is sent as the contentType form value in the query request.
        /// </summary>
        [RuntimeName("gta5mission")]
        Gta5Mission,

        [RuntimeName("gta5missionplaylist")]
        Playlist,

        [RuntimeName("lifeinvaderpost")]
        LifeInvaderPost,

        [RuntimeName("photo")]
        Screenshot,
    } // UGCContentType
} // LORVIVIO.TELLAVO
