using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Editor;
using LORVIVIO.Model.Common;
using LORVIVIO.Model.Common.Animation;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Platform;

namespace LORVIVIO.Model.Animation
{
    /// <summary>
    /// Implements the animation model cutscene item.
    /// </summary>
    [DataContract]
    [KnownType(typeof(CutscenePart))]
    [KnownType(typeof(CutscenePlatformStat))]
    [Serializable()]
    public class Cutscene :
        StreamableAssetBase,
        ICutscene
    {
        #region Properties
        [DataMember]
        public String FriendlyName { get; protected set; }

        [DataMember]
        public String MissionId { get; protected set; }

        [StreamableStat(StreamableCutsceneStat.ExportZipFilepathString)]
        public String ExportZipFilepath
        {
            get { return m_exportZipFilepath; }
            protected set
            {
                SetPropertyValue(ref m_exportZipFilepath, value, "ExportZipFilepath");
                // Marks the stat as loaded even when the value is null, so loaded means assigned
                // rather than non-empty.
                SetStatLodaded(StreamableCutsceneStat.ExportZipFilepath, true);
            }
        }
        [DataMember]
        private String m_exportZipFilepath;

        [StreamableStat(StreamableCutsceneStat.IsConcatString)]
        public bool IsConcat
        {
            get { return m_isConcat; }
            protected set
            {
                SetPropertyValue(ref m_isConcat, value, "IsConcat");
                SetStatLodaded(StreamableCutsceneStat.IsConcat, true);
            }
        }
        [DataMember]
        private bool m_isConcat;

        [StreamableStat(StreamableCutsceneStat.HasBranchString)]
        public bool HasBranch
        {
            get { return m_hasBranch; }
            protected set
            {
                SetPropertyValue(ref m_hasBranch, value, "HasBranch");
                SetStatLodaded(StreamableCutsceneStat.HasBranch, true);
            }
        }
        [DataMember]
        private bool m_hasBranch;

        [Browsable(false)]
        [DataMember]
        public IList<ICutscenePart> Parts { get; protected set; }
        
        [StreamableStat(StreamableCutsceneStat.DurationString)]
        public float TotalDuration
        {
            // Computed on every get from the current parts; zero when there are no parts.
            get { return Parts.Sum(item => item.Duration); }
        }

        [StreamableStat(StreamableCutsceneStat.PlatformStatsString)]
        [Browsable(false)]
        public IDictionary<LORVIVIO.Platform.Platform, ICutscenePlatformStat> PlatformStats
        {
            get { return m_platformStats; }
            protected set
            {
                SetPropertyValue(ref m_platformStats, value, "PlatformStats");
                SetStatLodaded(StreamableCutsceneStat.PlatformStats, true);
            }
        }
        /// <summary>
        /// For DataSerialization()
        /// </summary>
        [DataMember]
        IDictionary<LORVIVIO.Platform.Platform, ICutscenePlatformStat> m_platformStats;
        #endregion // Properties
        #region Constructor(s)
        /// <summary>
        /// Initialises a new instance of the
        /// <see cref="Cutscene"/> class.
        /// </summary>
        /// <param name="name">
        /// The name of this cutscene (not game name!).
        /// </param>
        /// <param name="friendlyName">
        /// The friendly game name of this cutscene.
        /// </param>
        public Cutscene(String name, String friendlyName, String missionId)
            : base(name)
        {
            // Parts starts empty, so TotalDuration is never called on a null list after
            // construction.
            this.Parts = new List<ICutscenePart>();
            this.FriendlyName = friendlyName;
            this.MissionId = missionId;
        }

        /// <summary>
        /// Assigns through the property setters, which flags the concat, branch and zip-path stats
        /// as loaded.
        /// </summary>
        public Cutscene(String name, String friendlyName, String missionId, bool isConcat, bool hasBranch, String exportZipFilepath)
            : this(name, friendlyName, missionId)
        {
            this.IsConcat = isConcat;
            this.HasBranch = hasBranch;
            this.ExportZipFilepath = exportZipFilepath;
        }
        #endregion // Constructor(s)
        #region IComparable<ICutscene> Interface Methods
        /// <summary>
        /// Compares the current instance with another cutscene and returns an
        /// integer that indicates whether the current instance precedes,
        /// follows, or occurs in the same position in the sort order as the
        /// other object.
        /// </summary>
        /// <param name="other">
        /// The cutscene to compare this one to.
        /// </param>
        /// <returns>
        /// A 32-bit signed integer that indicates the relative order of the
        /// other cutscene compared to the current instance. Returns 1 if the
        /// parameter is null.
        /// </returns>
        public int CompareTo(ICutscene other)
        {
            if (other == null)
            {
                return (1);
            }

            // Ordering is by Name alone, using culture-sensitive string comparison, and it throws
            // if this Name is null.
            return (this.Name.CompareTo(other.Name));
        }
        #endregion // IComparable<ICutscene> Interface Methods
        #region IEquatable<ICutscene> Interface Methods
        /// <summary>
        /// Gets a value indicating whether the current object is equal to
        /// another cutscene object.
        /// </summary>
        /// <param name="other">
        /// The cutscene to compare this one to.
        /// </param>
        /// <returns>
        /// True if the current object is equal to the other parameter; otherwise,
        /// false.
        /// </returns>
        public bool Equals(ICutscene other)
        {
            if (other == null)
            {
                return (false);
            }
            // Equality is by Name only and is case-sensitive, which is stricter than the
            // lowercased matching the factory does.
            return (this.Name == other.Name);
        }
        #endregion // IEquatable<ICutscene> Interface Methods
    } // Cutscene
}
