/*
 * Loads a level's stats from local sources: the game view's content tree, the Bugstar map service
 * with a disk cache as fallback, and the XML files in the level's scenario folder.
 * LoadStatsInternal checks which stats are requested and runs only the loaders for those groups.
 * Each loader fills every stat in its group at once. The Bugstar loader logs in read-only, reads
 * the project and then the map, copies the map's image and corner points, and writes them to the
 * cache. If any of those steps fails, it reads the cache instead. When no data is found, a stat is
 * flagged as loaded through SetStatLodaded even though its value stays unset.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Media.Imaging;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using LORVIVIO.Configuration;
using LORVIVIO.Configuration.Bugstar;
using LORVIVIO.Base.ConfigParser;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Math;
using LORVIVIO.Base.Net;
using LORVIVIO.Interop.Bugstar;
using LORVIVIO.Interop.Bugstar.Game;
using LORVIVIO.Interop.Bugstar.Organisation;
using LORVIVIO.Model.Common;
using LORVIVIO.Model.Common.Extensions;
using LORVIVIO.Model.Common.Map;
using ILevelCollection = LORVIVIO.Model.Common.ILevelCollection;

namespace LORVIVIO.Model.Asset.Level
{
    /// <summary>
    /// 
    /// </summary>
    public class LocalLevel : LORVIVIO.Model.Asset.Level.Level
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="LocalLevel"/> class.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="parentCollection"></param>
        public LocalLevel(String name, ILevelCollection parentCollection)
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
            // The cast throws InvalidCastException if the level sits in any other collection type;
            // the collection supplies the game view, the Bugstar config and the core config.
            LocalLevelCollection collection = (LocalLevelCollection)ParentCollection;
            // Each array lists the stats that one loader fills together, so requesting any one
            // member runs the whole loader for that group.
            StreamableStat[] dataPathStats = { StreamableLevelStat.ExportDataPath, StreamableLevelStat.ProcessedDataPath };
            StreamableStat[] bugstarStats = { StreamableLevelStat.BackgroundImage, StreamableLevelStat.ImageBounds };
            StreamableStat[] spawnpointStats = { StreamableLevelStat.SpawnPoints, StreamableLevelStat.SpawnPointClusters, StreamableLevelStat.ChainingGraphs };
            
            // The three checks are independent: a request for {ImageBounds, SpawnPoints} runs the
            // Bugstar loader and then the spawn point loader, and the Bugstar loader also loads
            // BackgroundImage.
            if (statsToLoad.Intersect(dataPathStats).Any())
            {
                LoadBasicExportStats(collection.GameView);
            }

            if (statsToLoad.Intersect(bugstarStats).Any())
            {
                LoadStatsFromBugstar(collection.BugstarConfig, collection.Config);
            }

            if (statsToLoad.Intersect(spawnpointStats).Any())
            {
                LoadSpawnPointStats(collection.GameView);
            }
        }

        /// <summary>
        /// Loads the basic stats from a local perspective; e.g. Export and Processed data paths.
        /// </summary>
        /// <param name="gv"></param>
        internal void LoadBasicExportStats(ConfigGameView gv)
        {
            // The code treats a null result as a level with no content node and handles it in the
            // else branch.
            ContentNodeLevel levelNode = this.GetConfigLevelNode(gv);
            if (levelNode != null)
            {
                // Both roots are normalised with GetFullPath so that Replace can match them inside
                // the normalised level path, e.g. "<root>\export\levels\a" becomes
                // "<root>\processed\levels\a". Replace is an ordinal, case-sensitive match, so if
                // the export root does not appear, the processed path equals the export path.
                String exportDir = Path.GetFullPath(gv.ExportDir);
                String processedDir = Path.GetFullPath(gv.ProcessedDir);

                this.ExportDataPath = Path.GetFullPath(levelNode.AbsolutePath);
                this.ProcessedDataPath = Path.GetFullPath(ExportDataPath.Replace(exportDir, processedDir));
            }
            else
            {
                // With no level node the two paths stay unset, but both are flagged as loaded.
                this.SetStatLodaded(StreamableLevelStat.ExportDataPath, true);
                this.SetStatLodaded(StreamableLevelStat.ProcessedDataPath, true);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="bugstarConfig"></param>
        internal void LoadStatsFromBugstar(IBugstarConfig bugstarConfig, IConfig config)
        {
            // The bounds are reset to a new box before any source is tried, so a level with no
            // Bugstar id ends up with an empty box.
            this.ImageBounds = new BoundingBox2f();

            UInt32 id;
            // Levels without a Bugstar id skip both Bugstar and the cache.
            if (bugstarConfig.TryGetLevelId(this.Name, out id))
            {
                bool retrieved = false;

                // connect to bugstar to get the image for the level
                BugstarConnection connection = null;
                // Connection and login failures are caught on their own; the connection is set
                // back to null so the fetch block is skipped and the cache fallback runs.
                try
                {
                    connection = new BugstarConnection(bugstarConfig.RESTService, bugstarConfig.AttachmentService);
                    connection.Login(bugstarConfig.ReadOnlyUsername, bugstarConfig.ReadOnlyPassword, "");
                }
                catch (Exception e)
                {
                    Log.Log__Exception(e, "Unhandled exception during Bugstar connection.");
                    connection = null;
                }

                if (connection != null)
                {
                    try
                    {
                        // A null project or map leaves retrieved false, which sends control to the
                        // cache.
                        Project project = Project.GetProjectById(connection, bugstarConfig.ProjectId);
                        if (project != null)
                        {
                            LORVIVIO.Interop.Bugstar.Game.Map map = LORVIVIO.Interop.Bugstar.Game.Map.GetMapById(project, id);
                            if (map != null)
                            {
                                Image = map.Image;
                                // Freezing makes the bitmap read-only so it can be used from other
                                // threads.
                                Image.Freeze();

                                ImageBounds.Min = map.LowerLeft;
                                ImageBounds.Max = map.UpperRight;

                                // The cache is written only after a successful fetch. If saving
                                // throws, the exception is caught below, retrieved stays false,
                                // and whatever is in the cache is read back over the fetched
                                // values.
                                SaveDataToCache(config.CoreProject.Cache);
                                retrieved = true;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Log__Exception(e, "Unhandled exception during Bugstar connection.");
                    }
                }

                if (!retrieved)
                {
                    LoadDataFromCache(config.CoreProject.Cache);
                }
            }

            // Only BackgroundImage is flagged here; ImageBounds keeps whatever box the steps above
            // produced.
            if (this.Image == null)
            {
                this.SetStatLodaded(StreamableLevelStat.BackgroundImage, true);
            }
        }

        /// <summary>
        /// Loads the spawn points, spawn point clusters and chaining graphs for all of the spawnpoint xml
        /// files under a particular level.
        /// </summary>
        /// <param name="gv"></param>
        internal void LoadSpawnPointStats(ConfigGameView gv)
        {
            // Results are gathered in locals and assigned at the end, so the three properties
            // become empty lists when there is no level node or no scenario folder.
            IList<ISpawnPoint> spawnpoints = new List<ISpawnPoint>();
            IList<ISpawnPointCluster> clusters = new List<ISpawnPointCluster>();
            IList<IChainingGraph> graphs = new List<IChainingGraph>();

            // The first content node matching the level's name with the "level" type is used.
            ContentNodeLevel levelNode = (ContentNodeLevel)gv.Content.Root.FindAll(Name, "level").FirstOrDefault();
            if (levelNode != null)
            {
                this.ExportDataPath = Path.GetFullPath(levelNode.AbsolutePath);
                // Here the replacement uses gv.ExportDir and gv.ProcessedDir as written, without
                // GetFullPath, so it only changes the path when AbsolutePath contains that exact
                // text.
                this.ProcessedDataPath = Path.GetFullPath(levelNode.AbsolutePath.Replace(gv.ExportDir, gv.ProcessedDir));

                String scenarioDir = Path.GetFullPath(Path.Combine(levelNode.AbsolutePath, "scenario"));
                // Only files directly in "scenario" are read (GetFiles is not recursive), and
                // every file is tried as XML whatever its extension.
                if (Directory.Exists(scenarioDir))
                {
                    foreach (String file in Directory.GetFiles(scenarioDir))
                    {
                        // When a file fails partway through, the items already added from it stay
                        // in the lists; the rest of that file is skipped.
                        try
                        {
                            XDocument doc = XDocument.Load(file);
                            // The lookup tables are built once per document and shared by that
                            // document's points and clusters.
                            SpawnPointLookupTables tables = new SpawnPointLookupTables(doc);

                            // The leading "//" matches these paths at any depth in the document.
                            IEnumerable<XElement> spawnpointElements = doc.XPathSelectElements("//Points/MyPoints/Item");
                            foreach (XElement element in spawnpointElements)
                            {
                                spawnpoints.Add(new SpawnPoint(element, file, tables));
                            }

                            IEnumerable<XElement> clusterElements = doc.XPathSelectElements("//Clusters/Item");
                            foreach (XElement element in clusterElements)
                            {
                                clusters.Add(new SpawnPointCluster(element, file, tables));
                            }

                            IEnumerable<XElement> graphElements = doc.XPathSelectElements("//ChainingGraph");
                            foreach (XElement element in graphElements)
                            {
                                graphs.Add(new ChainingGraph(element, file));
                            }
                        }
                        catch (Exception)
                        {
                            // This means the file failed to be loaded as an xml document... do nothing here.
                        }
                    }
                }
            }

            SpawnPoints = spawnpoints;
            SpawnPointClusters = clusters;
            ChainingGraphs = graphs;
        }
        #endregion // Enumerable Loading Methods

        #region Private Methods
        /// <summary>
        /// 
        /// </summary>
        /// <param name="cacheDir"></param>
        private void SaveDataToCache(String cacheDir)
        {
            // Image
            if (this.Image != null)
            {
                // CreateDirectory also creates any missing parent folders.
                string cachedImageFilePath = this.GetCachedImageFilePath(cacheDir);
                string cachedImageDirectory = Path.GetDirectoryName(cachedImageFilePath);
                if (!Directory.Exists(cachedImageDirectory))
                {
                    Directory.CreateDirectory(cachedImageDirectory);
                }

                // FileMode.Create overwrites any earlier cached image for this level.
                FileStream imageCacheStream = new FileStream(this.GetCachedImageFilePath(cacheDir), FileMode.Create);
                JpegBitmapEncoder encoder = new JpegBitmapEncoder();
                // The image is saved as a JPEG at quality 100, the highest setting.
                encoder.QualityLevel = 100;
                encoder.Frames.Add(BitmapFrame.Create(this.Image));
                encoder.Save(imageCacheStream);
                imageCacheStream.Close();
            }

            // Bounds
            string cachedBoundsFilePath = this.GetCachedBoundsFilePath(cacheDir);
            string cachedBoundsDirectory = Path.GetDirectoryName(cachedBoundsFilePath);
            if (!Directory.Exists(cachedBoundsDirectory))
            {
                Directory.CreateDirectory(cachedBoundsDirectory);
            }

            // Writes bounds/lowerleft/{x,y} and bounds/upperright/{x,y}, the same XPaths that
            // LoadDataFromCache reads back.
            XmlWriter writer = XmlWriter.Create(cachedBoundsFilePath);
            writer.WriteStartElement("bounds");
            writer.WriteStartElement("lowerleft");
            // ToString uses the current culture, which matches the float.Parse calls on reload as
            // long as the culture is the same.
            writer.WriteElementString("x", ImageBounds.Min.X.ToString());
            writer.WriteElementString("y", ImageBounds.Min.Y.ToString());
            writer.WriteEndElement();
            writer.WriteStartElement("upperright");
            writer.WriteElementString("x", ImageBounds.Max.X.ToString());
            writer.WriteElementString("y", ImageBounds.Max.Y.ToString());
            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.Close();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="cacheDir"></param>
        private void LoadDataFromCache(String cacheDir)
        {
            // Image
            string imageFile = this.GetCachedImageFilePath(cacheDir);
            // The image and the bounds file are loaded independently, so either one can be
            // restored without the other.
            if (File.Exists(imageFile))
            {
                Stream imageStreamSource = null;
                imageStreamSource = new FileStream(imageFile, FileMode.Open, FileAccess.Read, FileShare.Read);
                BitmapImage bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                // OnLoad decodes the whole image during EndInit, which is why the stream can be
                // closed in the finally block right after.
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.StreamSource = imageStreamSource;
                try
                {
                    bitmapImage.EndInit();
                }
                finally
                {
                    imageStreamSource.Close();
                }
                this.Image = bitmapImage;
                this.Image.Freeze();
            }

            // Bounds
            string boundsFile = this.GetCachedBoundsFilePath(cacheDir);
            if (File.Exists(boundsFile))
            {
                XmlDocument doc = new XmlDocument();
                // A null resolver stops the document from fetching external resources such as DTDs
                // while loading.
                doc.XmlResolver = null;
                doc.Load(boundsFile);

                // If any of the four nodes is missing, SelectSingleNode returns null and reading
                // InnerText throws, and nothing in this method catches it.
                this.ImageBounds = new BoundingBox2f();
                XmlNode MinX = doc.SelectSingleNode("/bounds/lowerleft/x");
                XmlNode MinY = doc.SelectSingleNode("/bounds/lowerleft/y");
                this.ImageBounds.Min = new Vector2f(float.Parse(MinX.InnerText), float.Parse(MinY.InnerText));

                XmlNode MaxX = doc.SelectSingleNode("/bounds/upperright/x");
                XmlNode MaxY = doc.SelectSingleNode("/bounds/upperright/y");
                this.ImageBounds.Max = new Vector2f(float.Parse(MaxX.InnerText), float.Parse(MaxY.InnerText));
            }
        }

        /// <summary>
        /// Returns the absolute file path to the cached image.
        /// </summary>
        /// <param name="cacheDir">Cache directory.</param>
        /// <returns>Absolute cached image path.</returns>
        private string GetCachedImageFilePath(string cacheDir)
        {
            // The image and bounds files share the folder <cacheDir>\Bugstar\Map\<level name>, so
            // each level has its own cache entry.
            return Path.Combine(cacheDir, "Bugstar", "Map", this.Name, "image.jpg");
        }

        /// <summary>
        /// Returns the absolute file path to the cached image bounds file.
        /// </summary>
        /// <param name="cacheDir">Cache directory.</param>
        /// <returns>Absolute cached image bounds file path.</returns>
        private string GetCachedBoundsFilePath(string cacheDir)
        {
            return Path.Combine(cacheDir, "Bugstar", "Map", this.Name, "bounds.xml");
        }
        #endregion // Private Methods
    } // LocalLevel
} // LORVIVIO.Model.Asset.Level
