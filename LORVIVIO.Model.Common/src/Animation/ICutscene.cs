using System;
using System.Collections.Generic;

namespace LORVIVIO.Model.Common.Animation
{
    /// <summary>
    /// A cutscene: one or more exported parts, with its export and per-platform statistics.
    /// </summary>
    public interface ICutscene : IAsset, IStreamableObject, IComparable<ICutscene>, IEquatable<ICutscene>
    {
        String FriendlyName { get; }
        String MissionId { get; }
        String ExportZipFilepath { get; }
        bool IsConcat { get; }
        bool HasBranch { get; }
        IList<ICutscenePart> Parts { get; }
        float TotalDuration { get; }
        IDictionary<LORVIVIO.Platform.Platform, ICutscenePlatformStat> PlatformStats { get; }
    } // ICutscene

    /// <summary>
    /// The cutscenes of a build.
    /// </summary>
    public interface ICutsceneCollection : IAsset, ICollection<ICutscene>
    {
    } // ICutsceneCollection

    /// <summary>
    /// One exported part of a cutscene.
    /// </summary>
    public interface ICutscenePart : IAsset
    {
        /// <summary>
        /// The part's length in seconds.
        /// </summary>
        float Duration { get; }
    } // ICutscenePart

    /// <summary>
    /// A cutscene's resource sizes on one platform.
    /// </summary>
    public interface ICutscenePlatformStat
    {
        LORVIVIO.Platform.Platform Platform { get; set; }
        uint PhysicalSize { get; set; }
        uint VirtualSize { get; set; }
    } // ICutscenePlatformStat
} // LORVIVIO.Model.Common.Animation namespace
