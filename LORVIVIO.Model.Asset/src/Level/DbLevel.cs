using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Media.Imaging;
using System.Xml.XPath;
using LORVIVIO.Configuration;
using LORVIVIO.Configuration.Bugstar;
using LORVIVIO.Base.ConfigParser;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Math;
using LORVIVIO.Base.Net;
using LORVIVIO.Interop.Bugstar.Game;
using LORVIVIO.Interop.Bugstar.Organisation;
using LORVIVIO.Model.Common;
using ILevel = LORVIVIO.Model.Common.ILevel;
using ILevelCollection = LORVIVIO.Model.Common.ILevelCollection;
using LORVIVIO.Model.Common.Map;
using LORVIVIO.Statistics.Client;
using LORVIVIO.Statistics.Client.ServiceClients;
using LORVIVIO.Statistics.Common.Dto.GameAssetStats;

namespace LORVIVIO.Model.Asset.Level
{
    /// <summary>
    /// 
    /// </summary>
    public class DbLevel : LORVIVIO.Model.Asset.Level.Level
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="DbLevel"/> class.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="parentCollection"></param>
        public DbLevel(String name, ILevelCollection parentCollection)
            : base(name, parentCollection)
        {
        }
        #endregion // Constructors

        #region Enumerable Loading Methods
        /// <summary>
        /// 
        /// </summary>
        /// <param name="statsToLoad"></param>
        protected override void LoadStatsInternal(IEnumerable<StreamableStat> statsToLoad)
        {
            // The parent must be a SingleBuildLevelCollection, since it supplies the build
            // identifier. This cast sits outside the try block, so any other parent throws to the
            // caller.
            SingleBuildLevelCollection collection = (SingleBuildLevelCollection)ParentCollection;
            // The service is not called at all when every requested stat is already loaded.
            if (!AreStatsLoaded(statsToLoad))
            {
                try
                {
                    using (BuildClient client = new BuildClient())
                    {
                        // The service accepts a list of level identifiers. Only this level's hash
                        // is sent.
                        List<UInt32> identifiers = new List<UInt32>();
                        identifiers.Add(Hash);

                        StreamableStatFetchDto fetchParams = new StreamableStatFetchDto(identifiers, statsToLoad.ToList());
                        IList<LevelStatDto> dtos = client.GetMultipleLevelStats(collection.BuildIdentifier, fetchParams);
                        foreach (LevelStatDto dto in dtos)
                        {
                            // Only the DTO whose identifier matches this level's hash is applied.
                            // Any others in the response are ignored.
                            if (dto.Identifier == this.Hash)
                            {
                                LoadStatsFromDatabase(dto, statsToLoad);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any failure is logged and swallowed, and the requested stats stay unloaded.
                    Log.Log__Exception(e, "Unhandled exception while retrieving weapon stats.");
                }
            }
        }

        /// <summary>
        /// Takes the incoming dto and loads all of the stats that are loadable and that appear
        /// in the incoming requested stats colleciton.
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="requestedStats"></param>
        internal void LoadStatsFromDatabase(LevelStatDto dto, IEnumerable<StreamableStat> requestedStats)
        {
            // Both lookups map each stat to the property marked up for it, one on the model and
            // one on the DTO.
            IDictionary<StreamableStat, PropertyInfo> properties = StreamableStatUtils.GetPropertyInfoLookup(this.GetType());
            IDictionary<StreamableStat, PropertyInfo> dtoProps = StreamableStatUtils.GetPropertyInfoLookup(dto.GetType());
            // Stats that are already loaded are skipped, so a repeated request never overwrites
            // existing values.
            foreach (StreamableStat stat in requestedStats.Where(item => !this.IsStatLoaded(item)))
            {
                // The stat must be marked up on both the DTO and the model. Otherwise it is only
                // logged and stays unloaded.
                if (dtoProps.ContainsKey(stat) && properties.ContainsKey(stat))
                {
                    if (stat.DtoToModelRequiresProcessing)
                    {
                        ProcessComplexLevelStat(dto, stat);
                    }
                    else
                    {
                        Object value = dtoProps[stat].GetValue(dto, null);
                        properties[stat].SetValue(this, value, null);
                    }
                }
                else
                {
                    Log.Log__Error("One of the MapSectionStat dto class or the model class doesn't have the '{0}' stat marked up.", stat);
                }
            }
        }

        /// <summary>
        /// Process the stats found in the Dto which are marked as requiring processing; processing
        /// defined being could contain multiple property values, needs additional data that isn't inside
        /// the dto or  is actually made to hold multiple set of different props.
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="stat"></param>
        private void ProcessComplexLevelStat(LevelStatDto dto, StreamableStat stat)
        {
            // A stat outside these four branches is left untouched here.
            if (stat == StreamableLevelStat.BackgroundImage)
            {
                ProcessBackgroundImageStat(dto.ImageData);
            }
            else if (stat == StreamableLevelStat.SpawnPoints)
            {
                ProcessSpawnPointStats(dto.SpawnPoints);
            }
            else if (stat == StreamableLevelStat.SpawnPointClusters)
            {
                // We don't currently support Spawn Point Clusters for the database stats right now. This is here
                // to avoid the loading of stats that will never appear.
                this.SpawnPointClusters = new List<ISpawnPointCluster>();
            }
            else if (stat == StreamableLevelStat.ChainingGraphs)
            {
                // We don't currently support chaining graphs for the database stats right now. This is here
                // to avoid the loading of stats that will never appear.
                this.ChainingGraphs = new List<IChainingGraph>();
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="imageData"></param>
        private void ProcessBackgroundImageStat(byte[] imageData)
        {
            if (imageData != null)
            {
                BitmapImage MyImage = new BitmapImage();
                MyImage.BeginInit();
                // The image decodes from the DTO's byte array.
                MyImage.StreamSource = new MemoryStream(imageData);
                MyImage.EndInit();
                this.Image = MyImage;
                // Freezing makes the image read-only, so it can be used from threads other than
                // the one that created it.
                this.Image.Freeze();
            }
            else
            {
                // No image was assigned, so the stat is flagged as loaded by hand to stop it being
                // requested again.
                this.SetStatLodaded(StreamableLevelStat.BackgroundImage, true);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="dtos"></param>
        private void ProcessSpawnPointStats(List<SpawnPointStatDto> dtos)
        {
            // The list is replaced rather than appended to. The dtos list must not be null.
            SpawnPoints = new List<ISpawnPoint>();
            foreach (SpawnPointStatDto dto in dtos)
            {
                SpawnPoint point = new SpawnPoint(dto.Name);
                point.LoadStatsFromDatabase(dto);
                SpawnPoints.Add(point);
            }
        }
        #endregion // Enumerable Loading Methods
    } // DbLevel
} // LORVIVIO.Model.Asset.Level
