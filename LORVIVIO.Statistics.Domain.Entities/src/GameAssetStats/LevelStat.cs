/*
 * Records the statistics gathered for one Level in one Build: the export and processed data paths,
 * the level's extents, an optional background image and the spawn points found in it. LowerLeft
 * and UpperRight give two corners of the level's bounds as GeoAPI points and share one
 * StreamableStat identifier string. Every property is a plain auto-property and the constructor
 * only calls the base, so references start null until the caller fills them.
 */
using System.Collections.Generic;
using GeoAPI.Geometries;
using LORVIVIO.Model.Common;
using LORVIVIO.Statistics.Domain.Entities.GameAssets;

namespace LORVIVIO.Statistics.Domain.Entities.GameAssetStats
{
    #region Namespace Imports
    #endregion // Namespace Imports
    
    /// <summary>
    /// 
    /// </summary>
    public class LevelStat : DomainEntityBase
    {
        #region Constructor(s)
        /// <summary>
        /// 
        /// </summary>
        public LevelStat()
            : base()
        {
        }
        #endregion // Constructor(s)

        #region Properties
        /// <summary>
        /// 
        /// </summary>
        public virtual Build Build
        {
            get;
            set;
        }

        /// <summary>
        /// 
        /// </summary>
        public virtual Level Level
        {
            get;
            set;
        }

        /// <summary>
        /// 
        /// </summary>
        [StreamableStat("DABAB0F0-A7CD-4B6C-89D5-AB182B8082CB")]
        public virtual string ExportDataPath
        {
            get;
            set;
        }

        /// <summary>
        /// 
        /// </summary>
        [StreamableStat("0FD27D71-3156-4B8D-A128-D17FC4D74AF5")]
        public virtual string ProcessedDataPath
        {
            get;
            set;
        }

        /// <summary>
        /// 
        /// </summary>
        [StreamableStat("CB8C57F7-6D10-4BC3-9B72-CEA129072D46")]
        public virtual IPoint LowerLeft
        {
            // LowerLeft and UpperRight are set separately and stored exactly as given; nothing
            // checks that LowerLeft really lies below and to the left of UpperRight.
            get;
            set;
        }

        /// <summary>
        /// 
        /// </summary>
        [StreamableStat("CB8C57F7-6D10-4BC3-9B72-CEA129072D46")]
        public virtual IPoint UpperRight
        {
            get;
            set;
        }

        /// <summary>
        /// 
        /// </summary>
        [StreamableStat("16A4E4A3-0AA7-4269-8B96-738E18DCF9A4")]
        public virtual LevelImage BackgroundImage
        {
            get;
            set;
        }

        /// <summary>
        /// 
        /// </summary>
        [StreamableStat("6D19DCAE-9244-4CC4-83A2-504A14384BBB")]
        public virtual IList<SpawnPointStat> SpawnPointStats
        {
            // Null until assigned; it holds SpawnPointStat records, the same type that
            // SimpleMapArchetypeStat keeps for each archetype.
            get;
            set;
        }
        #endregion // Properties
    }

} // LORVIVIO.Statistics.Domain.Entities.GameAssetStats namespace
