/*
 * Holds the per-build statistics recorded for one placed entity: where it sits, its bounding box,
 * its priority and reference flags, and its level-of-detail settings. It links back to the Build,
 * the Entity asset and the ArchetypeStat it instantiates, and to the containers it may belong to:
 * a MapSectionStat, an InteriorArchetypeStat or a RoomStat. LodParent and LodChildren let entity
 * stats form a level-of-detail tree among themselves. Every property is a plain auto-property, so
 * nothing here checks that the links agree with each other.
 */
using System.Collections.Generic;
using GeoAPI.Geometries;
using LORVIVIO.Model.Common;
using LORVIVIO.Model.Common.Map;
using LORVIVIO.Statistics.Domain.Entities.GameAssets;

namespace LORVIVIO.Statistics.Domain.Entities.GameAssetStats
{
    #region Namespace Imports
    #endregion // Namespace Imports

    /// <summary>
    /// 
    /// </summary>
    public class EntityStat : DomainEntityBase
    {
        #region Constructor(s)
        /// <summary>
        /// 
        /// </summary>
        public EntityStat()
            : base()
        {
        }
        #endregion // Constructor(s)

        #region Properties
        /// <summary>
        /// Back reference to our build.
        /// </summary>
        public virtual Build Build
        {
            // The class never assigns anything itself, so a new instance starts with every
            // reference null, every bool false and PriorityLevel zero until the caller fills them.
            get;
            set;
        }

        /// <summary>
        /// Back reference to our entity asset.
        /// </summary>
        public virtual Entity Entity
        {
            get;
            set;
        }

        /// <summary>
        /// Back reference to our archetype stat.
        /// </summary>
        public virtual ArchetypeStat ArchetypeStat
        {
            get;
            set;
        }

        /// <summary>
        /// Back reference to our map section.
        /// </summary>
        public virtual MapSectionStat MapSectionStat
        {
            get;
            set;
        }

        /// <summary>
        /// Back reference to our archetype stat.
        /// </summary>
        public virtual InteriorArchetypeStat InteriorStat
        {
            // Same type that holds an EntityStats list; setting this reference does not add this
            // stat to that list.
            get;
            set;
        }

        /// <summary>
        /// Back reference to our room stat.
        /// </summary>
        public virtual RoomStat RoomStat
        {
            get;
            set;
        }

        /// <summary>
        /// 
        /// </summary>
        [StreamableStat("E2B8ED54-911B-4B3B-87BF-32AD3F8F6986")]
        public virtual IPoint Location
        {
            get;
            set;
        }

        /// <summary>
        /// 
        /// </summary>
        [StreamableStat("EA4CC668-84BE-44AC-A5B7-F6201A027A47")]
        public virtual IPoint BoundingBoxMin
        {
            // BoundingBoxMin and BoundingBoxMax carry the same StreamableStat identifier string,
            // while every other tagged property in this class has its own.
            get;
            set;
        }

        /// <summary>
        /// 
        /// </summary>
        [StreamableStat("EA4CC668-84BE-44AC-A5B7-F6201A027A47")]
        public virtual IPoint BoundingBoxMax
        {
            get;
            set;
        }

        /// <summary>
        /// 
        /// </summary>
        [StreamableStat("C5932565-FFDE-4EDC-A937-DDB055C9EC66")]
        public virtual int PriorityLevel
        {
            // Stored independently of IsLowPriority; nothing in this class derives one from the
            // other.
            get;
            set;
        }

        /// <summary>
        /// 
        /// </summary>
        [StreamableStat("425DB729-7EB1-4AAA-BB0C-63A848E66455")]
        public virtual bool IsLowPriority
        {
            get;
            set;
        }
        
        /// <summary>
        /// 
        /// </summary>
        [StreamableStat("82AC2AFC-B606-49B6-8456-A569B2B47A97")]
        public virtual bool IsReference
        {
            get;
            set;
        }

        /// <summary>
        /// 
        /// </summary>
        [StreamableStat("8AB58E72-057E-4A98-AA8A-214B52323CC3")]
        public virtual bool IsInteriorReference
        {
            get;
            set;
        }

        /// <summary>
        /// 
        /// </summary>
        [StreamableStat("4EA713A8-A990-4768-BA85-B6EC0CFAEA91")]
        public virtual EnumReference<LodLevel> LodLevel
        {
            get;
            set;
        }

        /// <summary>
        /// 
        /// </summary>
        [StreamableStat("C0248540-B5B6-4494-98E3-C9F8C955315E")]
        public virtual float? LodDistanceOverride
        {
            // Nullable, so an entity with no recorded override keeps null instead of 0.
            get;
            set;
        }

        /// <summary>
        /// 
        /// </summary>
        [StreamableStat("76D1874F-DE50-4779-AC27-58505C2F1782")]
        public virtual EntityStat LodParent
        {
            // LodParent is tagged for streaming while LodChildren is not. The two sides are
            // separate properties, so code that sets a parent must also add the child to the
            // parent's LodChildren if both are to agree.
            get;
            set;
        }

        /// <summary>
        /// 
        /// </summary>
        public virtual IList<EntityStat> LodChildren
        {
            get;
            set;
        }

        /// <summary>
        /// 
        /// </summary>
        [StreamableStat("08D5CF23-D8CD-4F5E-95EA-27BAD19A8CBA")]
        public virtual bool ForceBakeCollision
        {
            get;
            set;
        }
        #endregion // Properties
    }

} // LORVIVIO.Statistics.Domain.Entities.GameAssetStats namespace
