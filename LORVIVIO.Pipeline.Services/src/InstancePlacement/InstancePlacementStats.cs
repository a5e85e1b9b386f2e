/*
 * Reads and writes per-container instance placement statistics as XML, with one Archetype element
 * per archetype and one Batch per recorded box, and can draw the batch boxes into a bitmap. It
 * also loads a set of placement textures (a base texture plus optional _data and _tint companions,
 * and optional global overrides) and samples pixels from them under per-bitmap locks. It turns BVH
 * triangles into rounded primitives with planes and palette colours, and it provides XML
 * serialisation helpers for 2D vectors and colours. InstanceTexture.LoadTextures must succeed
 * before any pixel query, because Width and Height stay zero until then and every range check
 * fails.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Drawing;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Xml.XPath;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Base.Math;

namespace LORVIVIO.Pipeline.Services.InstancePlacement
{
    /// <summary>
    /// A <see cref="InstancePlacementStat"/> that holds references to all of the archetype
    /// stats that were loaded from within the optimised container file.
    /// </summary>
    public class InstancePlacementContainerStat : InstancePlacementStat
    {
        #region Properties
        /// <summary>
        /// The name of the container this stat is for.
        /// </summary>
        public string ContainerName { get; private set; }

        /// <summary>
        /// The name of the region this container is in.
        /// </summary>
        public string RegionName { get; private set; }

        /// <summary>
        /// Stats for each of the archetypes used within the container.
        /// </summary>
        public Dictionary<string, List<InstancePlacementArchetypeStat>> ContainerStats { get; private set; }
        #endregion // Properties

        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="containerName"></param>
        /// <param name="regionName"></param>
        public InstancePlacementContainerStat(String containerName, String regionName)
        {
            this.ContainerName = containerName;
            this.RegionName = regionName;
            // ContainerStats starts empty and is filled only through AddBatchStats, so a new stat
            // has no archetype keys.
            this.ContainerStats = new Dictionary<string, List<InstancePlacementArchetypeStat>>();
        }
        #endregion // Constructors

        #region Controller Methods
        /// <summary>
        /// Adds a new batch to the stat.
        /// </summary>
        /// <param name="archetype"></param>
        /// <param name="batchStat"></param>
        public void AddBatchStats(string archetype, InstancePlacementArchetypeStat batchStat)
        {
            // Each archetype key maps to a list with one entry per batch added. The first batch
            // for a name creates the list and later ones append, so batches are kept side by side
            // rather than merged.
            if (!this.ContainerStats.ContainsKey(archetype))
            {
                this.ContainerStats.Add(archetype, new List<InstancePlacementArchetypeStat>());
            }

            this.ContainerStats[archetype].Add(batchStat);
            // The same batch is also folded into the container's own inherited totals. The
            // container therefore aggregates every batch of every archetype, while ContainerStats
            // keeps them separate per archetype. Only the count, occupancy, volume and bounds are
            // passed on.
            this.AddInstanceBatch(
                batchStat.TotalInstanceCount,
                batchStat.TotalOccupancy,
                batchStat.TotalVolume,
                batchStat.BoundingBox,
                -1);
        }

        #endregion // Controller Methods
    } // InstancePlacementContainerStat

    /// <summary>
    /// Contains aggregate stats about a single archetype contained with in a 
    /// <see cref="InstancePlacementContainerStat"/> object.
    /// </summary>
    public class InstancePlacementArchetypeStat : InstancePlacementStat
    {
        #region Properties
        /// <summary>
        /// The name of the archetype these stats are for.
        /// </summary>
        public string ArchetypeName { get; private set; }

        /// <summary>
        /// The colour that is to be used for this archetype when placing it within 
        /// a picture.
        /// </summary>
        public Color ListColour { get; set; }
        #endregion // Properties

        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="archetypeName"></param>
        public InstancePlacementArchetypeStat(string archetypeName)
        {
            // All four bound-size vectors start at zero, so a stat built for a single batch has
            // defined values before AddInstanceBatch is called, as LoadContainerStatsFile does
            // right after construction.
            Vector3f nullBound = new Vector3f(0.0f, 0.0f, 0.0f);
            this.TotalBoundSize = nullBound;
            this.MinBoundSize = nullBound;
            this.MaxBoundSize = nullBound;
            this.AverageBoundSize = nullBound;

            this.ArchetypeName = archetypeName;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="archetypeName"></param>
        /// <param name="batchList"></param>
        public InstancePlacementArchetypeStat(string archetypeName, IEnumerable<InstancePlacementArchetypeStat> batchList)
        {
            // Builds one combined stat for an archetype from several per-batch stats, such as the
            // list stored under one key of ContainerStats. The combining itself is done by the
            // inherited AddInstanceBatches.
            this.ArchetypeName = archetypeName;
            this.AddInstanceBatches(batchList);
        }
        #endregion // Constructors
    } // InstancePlacementArchetypeStat 

    /// <summary>
    /// Static helpers that move an InstancePlacementContainerStat to and from its XML form and draw
    /// its batch bounds into a bitmap.
    /// </summary>
    public class InstancePlacementStatsUtil
    {
        #region Statics
        /// <summary>
        /// Constructs an instance placement stat object by reading all of the data
        /// from within the file.
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static InstancePlacementContainerStat LoadContainerStatsFile(string filename)
        {
            // If the container, region or name attribute, or any Batch attribute or child element,
            // is missing, the Attribute or Element call returns null. Reading .Value or a child
            // from it then throws a NullReferenceException, and no partial result is returned.
            XDocument doc = XDocument.Load(filename);
            string containerName = doc.Root.Attribute("container").Value;
            string regionName = doc.Root.Attribute("region").Value;

            // The XPath is absolute, so Archetype elements are found only when the root is named
            // InstancePlacementStats. With any other root name the container comes back with its
            // names but no batches. The summary elements such as TotalBatches are not read;
            // container totals are rebuilt from the batches.
            IEnumerable<XElement> archetypeElems = doc.Root.XPathSelectElements("/InstancePlacementStats/Archetype");
            InstancePlacementContainerStat containerStat = new InstancePlacementContainerStat(containerName, regionName);
            foreach (XElement archetypeElem in archetypeElems)
            {
                string archetypeName = archetypeElem.Attribute("name").Value;
                IEnumerable<XElement> batches = archetypeElem.Elements("Batch");
                foreach (XElement batch in batches)
                {
                    // Each Batch element becomes its own single-batch stat object, so an archetype
                    // with three Batch elements ends up with a list of three entries in
                    // ContainerStats.
                    InstancePlacementArchetypeStat batchStats = new InstancePlacementArchetypeStat(archetypeName);
                    // Floats are read with XmlConvert, matching the invariant format that the
                    // attribute writes in SaveContainerStatsFile produce.
                    int instanceCount = Int32.Parse(batch.Attribute("InstanceCount").Value);
                    float occupancy = XmlConvert.ToSingle(batch.Attribute("Occupancy").Value);
                    float volume = XmlConvert.ToSingle(batch.Attribute("Volume").Value);

                    XElement boundElement = batch.Element("BatchBounds");
                    XElement boundElemMin = boundElement.Element("Min");
                    XElement boundElemMax = boundElement.Element("Max");
                    float minX = XmlConvert.ToSingle(boundElemMin.Attribute("X").Value);
                    float minY = XmlConvert.ToSingle(boundElemMin.Attribute("Y").Value);
                    float minZ = XmlConvert.ToSingle(boundElemMin.Attribute("Z").Value);
                    float maxX = XmlConvert.ToSingle(boundElemMax.Attribute("X").Value);
                    float maxY = XmlConvert.ToSingle(boundElemMax.Attribute("Y").Value);
                    float maxZ = XmlConvert.ToSingle(boundElemMax.Attribute("Z").Value);

                    // Min and Max are used as written; nothing checks that Min is below Max on
                    // each axis.
                    BoundingBox3f batchBounds = new BoundingBox3f(
                        new Vector3f(minX, minY, minZ),
                        new Vector3f(maxX, maxY, maxZ));

                    batchStats.AddInstanceBatch(instanceCount, occupancy, volume, batchBounds, -1);
                    // AddBatchStats files the batch under its archetype and also adds it to the
                    // container totals, so the loaded container matches one built batch by batch
                    // in memory.
                    containerStat.AddBatchStats(archetypeName, batchStats);
                }
            }

            return containerStat;
        }

        /// <summary>
        /// Saves the specified container stat to an XML file and a vector overview bitmap.
        /// </summary>
        /// <param name="statsFilename"></param>
        /// <param name="vectorBitmapFilename"></param>
        /// <param name="containerStat"></param>
        public static void SaveContainerStatsFile(string statsFilename,
                                                  string vectorBitmapFilename,
                                                  BoundingBox3f worldExtents,
                                                  InstancePlacementContainerStat containerStat)
        {
            // Either output is skipped when its file name is null or empty, so a caller can ask
            // for just the XML or just the bitmap.
            if (!String.IsNullOrEmpty(statsFilename))
            {
                XDocument doc = new XDocument();
                XElement root = new XElement(
                    "InstancePlacementStats",
                    new XAttribute("container", containerStat.ContainerName),
                    new XAttribute("region", containerStat.RegionName));

                doc.Add(root);
                // These summary values come from the inherited aggregates and are written for
                // readers of the file; LoadContainerStatsFile does not read them back.
                root.Add(new XElement("TotalBatches", containerStat.TotalBatchCount));
                root.Add(new XElement("TotalInstances", containerStat.TotalInstanceCount));
                root.Add(new XElement("MinBatchSize", containerStat.MinInstances));
                root.Add(new XElement("MaxBatchSize", containerStat.MaxInstances));
                root.Add(new XElement("AverageBatchSize", containerStat.AverageInstances));
                root.Add(new XElement("MinOccupancy", containerStat.MinOccupancy));
                root.Add(new XElement("MaxOccupancy", containerStat.MaxOccupancy));
                root.Add(new XElement("AverageOccupancy", containerStat.AverageOccupancy));
                root.Add(new XElement("MinVolume", containerStat.MinVolume));
                root.Add(new XElement("MaxVolume", containerStat.MaxVolume));
                root.Add(new XElement("AverageVolume", containerStat.AverageVolume));

                foreach (KeyValuePair<string, List<InstancePlacementArchetypeStat>> containerStatPair in containerStat.ContainerStats)
                {
                    XElement archetypeElement = new XElement("Archetype", new XAttribute("name", containerStatPair.Key));
                    foreach (InstancePlacementArchetypeStat archStat in containerStatPair.Value)
                    {
                        // Volume and occupancy are recomputed from each batch's box instead of
                        // being taken from the stat. Example: a box from (0,0,0) to (10,4,2) gives
                        // a volume of 80, and 40 instances give an occupancy of 0.5. A box that is
                        // flat on any axis gives a volume of 0, so the occupancy becomes infinity
                        // or NaN, which XmlConvert writes and reads back as INF or NaN.
                        Vector3f bounds = archStat.BoundingBox.Max - archStat.BoundingBox.Min;
                        float volume = bounds.X * bounds.Y * bounds.Z;
                        float occupancy = (float)archStat.TotalInstanceCount / volume;
                        
                        // These attribute and element names must stay in step with the ones
                        // LoadContainerStatsFile looks up, since that method finds them by exact
                        // string.
                        XElement batchElem = new XElement("Batch", 
                            new XAttribute("InstanceCount", archStat.TotalInstanceCount),
                            new XAttribute("Occupancy", occupancy),
                            new XAttribute("Volume", volume),
                            new XElement("BatchBounds",
                                new XElement("Min",
                                    new XAttribute("X", archStat.BoundingBox.Min.X),
                                    new XAttribute("Y", archStat.BoundingBox.Min.Y),
                                    new XAttribute("Z", archStat.BoundingBox.Min.Z)),
                                new XElement("Max",
                                    new XAttribute("X", archStat.BoundingBox.Max.X),
                                    new XAttribute("Y", archStat.BoundingBox.Max.Y),
                                    new XAttribute("Z", archStat.BoundingBox.Max.Z))));
                        archetypeElement.Add(batchElem);
                    }
                    root.Add(archetypeElement);
                }

                doc.Save(statsFilename);
            }

            if (!String.IsNullOrEmpty(vectorBitmapFilename))
            {
                // The bitmap has one pixel per world unit over the X and Y extent, truncated to
                // int; Z is ignored. A zero or negative size makes the Bitmap constructor throw an
                // ArgumentException.
                int sizeX = (int)(worldExtents.Max.X - worldExtents.Min.X);
                int sizeY = (int)(worldExtents.Max.Y - worldExtents.Min.Y);
                Bitmap bitmap = new Bitmap(sizeX, sizeY);
                Graphics graph = Graphics.FromImage(bitmap);
                foreach (KeyValuePair<string, List<InstancePlacementArchetypeStat>> containerStatPair in containerStat.ContainerStats)
                {
                    foreach (InstancePlacementArchetypeStat archStat in containerStatPair.Value)
                    {
                        float width = archStat.BoundingBox.Max.X - archStat.BoundingBox.Min.X;
                        float height = archStat.BoundingBox.Max.Y - archStat.BoundingBox.Min.Y;
                        // Offsets are measured from the world minimum, so that point lands on
                        // pixel (0,0). Example: a world min X of -100 and a batch min X of -40 put
                        // the rectangle at x 60. Image Y grows downward, so larger world Y appears
                        // lower in the picture.
                        float x = archStat.BoundingBox.Min.X - worldExtents.Min.X;
                        float y = archStat.BoundingBox.Min.Y - worldExtents.Min.Y;                        
                        // ListColour must be assigned by the caller before saving.
                        // LoadContainerStatsFile does not set it, and a default Color has zero
                        // alpha, so such outlines do not show.
                        SolidBrush colBrush = new SolidBrush(archStat.ListColour);
                        Pen colPen = new Pen(colBrush);
                        // Only the outline is drawn. Boxes from different archetypes overdraw each
                        // other in dictionary enumeration order.
                        graph.DrawRectangle(colPen, x, y, width, height);
                    }
                }

                // Always saved as a BMP, whatever extension the file name has.
                bitmap.Save(vectorBitmapFilename, System.Drawing.Imaging.ImageFormat.Bmp);
            }
        }
        #endregion // Statics
    } // InstancePlacementStatsUtil

    /// <summary>
    /// Represents a color from within an instance placement textures along with what 
    /// texture index it came from.
    /// </summary>
    public class ColorReference
    {
        /// <summary>
        /// TextureIndex is the position of the source entry in InstanceTexture.TextureEntries, or
        /// -1 when the colour was read from a global data or tint texture.
        /// </summary>
        public Color Color;
        public int TextureIndex;

        public ColorReference(Color col, int textureIndex)
        {
            this.Color = col;
            this.TextureIndex = textureIndex;
        }
    }

    /// <summary>
    /// Holds one base texture and its optional data and tint companions, each loaded into memory
    /// along with its path; a companion's fields are null when it is absent.
    /// </summary>
    public class InstanceTextureEntry
    {
        public String TexturePath;
        public Bitmap Texture;
        public String DataTexturePath;
        public Bitmap DataTexture;
        public String TintTexturePath;
        public Bitmap TintTexture;

        /// <summary>
        /// For single-argument calls, C# picks this constructor over the one with optional
        /// parameters, because it needs no default values filled in. It loads only the base
        /// texture, using a 256-byte file buffer.
        /// </summary>
        public InstanceTextureEntry(String texturePath)
        {
            // The image is copied into a memory-backed Bitmap before the stream is closed, so
            // pixel reads after this point do not depend on the source stream.
            FileStream fileStream = new FileStream(texturePath, FileMode.Open, FileAccess.Read, FileShare.Read, 256);
            Bitmap texture;
            using (Bitmap loaded = new System.Drawing.Bitmap(fileStream))
            {
                texture = new System.Drawing.Bitmap(loaded);
            }
            fileStream.Close();

            this.Texture = texture;
            this.TexturePath = texturePath;
            this.DataTexturePath = null;
            this.DataTexture = null;
            this.TintTexturePath = null;
            this.TintTexture = null;
        }

        /// <summary>
        /// A companion path that is null or empty is skipped, and its fields keep their default
        /// null. A path that does not exist throws from the FileStream constructor. All three
        /// images are copied into memory the same way as in the single-path constructor.
        /// </summary>
        public InstanceTextureEntry(String texturePath, String dataTexturePath = null, String tintTexturePath = null)
        {
            FileStream fileStream = new FileStream(texturePath, FileMode.Open, FileAccess.Read, FileShare.Read);
            Bitmap texture;
            using (Bitmap loaded = new System.Drawing.Bitmap(fileStream))
            {
                texture = new System.Drawing.Bitmap(loaded);
            }
            fileStream.Close();

            this.Texture = texture;
            this.TexturePath = texturePath;

            if (!String.IsNullOrEmpty(dataTexturePath))
            {
                fileStream = new FileStream(dataTexturePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                Bitmap dataTexture;
                using (Bitmap loaded = new System.Drawing.Bitmap(fileStream))
                {
                    dataTexture = new System.Drawing.Bitmap(loaded);
                }
                fileStream.Close();

                this.DataTexture = dataTexture;
                this.DataTexturePath = dataTexturePath;
            }

            if (!String.IsNullOrEmpty(tintTexturePath))
            {
                fileStream = new FileStream(tintTexturePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                Bitmap tintTexture;
                using (Bitmap loaded = new System.Drawing.Bitmap(fileStream))
                {
                    tintTexture = new System.Drawing.Bitmap(loaded);
                }
                fileStream.Close();

                this.TintTexture = tintTexture;
                this.TintTexturePath = tintTexturePath;
            }
        }
    }

    /// <summary>
    /// Holds a set of placement textures that share one pixel grid and answers per-pixel queries
    /// across them. Index-based results refer to positions in TextureEntries.
    /// </summary>
    public class InstanceTexture 
    {
        #region Constants
        const String LOG_CTX = "Instance Texture";
        /// <summary>
        /// When inputs are sorted, these strings are matched anywhere in a file name without its
        /// extension. They are also appended to a base name to build its companion paths: grass.png
        /// pairs with grass_data.png and grass_tint.png in the same folder.
        /// </summary>
        public static readonly String DATA_TEXTURE_PREFIX = "_data";
        public static readonly String TINT_TEXTURE_PREFIX = "_tint";
        #endregion // Constants

        public Int32 Width;
        public Int32 Height;
        public List<InstanceTextureEntry> TextureEntries;
        public Bitmap GlobalTintTexture;
        public Bitmap GlobalDataTexture;
        public TextureBounds Bounds;
        public BoundingBox3f ContainerBounds;

        public InstanceTexture(TextureBounds bounds, BoundingBox3f containerBounds)
        {
            this.Bounds = bounds;
            this.ContainerBounds = containerBounds;

            TextureEntries = new List<InstanceTextureEntry>();
        }

        /// <summary>
        /// Sorts the paths into base, data and tint lists, pairs each base with its companions, and
        /// checks companion sizes. It then loads the optional global textures and sets Width and
        /// Height from the first entry. Returns false and logs an error on a size mismatch or when
        /// no base texture was given; file errors throw instead.
        /// </summary>
        public bool LoadTextures(IUniversalLog log, String[] texturePaths, String globalTintTexturePath, String globalDataTexturePath)
        {
            List<String> baseTextures = new List<String>();
            List<String> dataTextures = new List<String>();
            List<String> tintTextures = new List<String>();

            foreach (String texpath in texturePaths)
            {
                String filename = Path.GetFileNameWithoutExtension(texpath);

                // Classification is a substring test, so a name such as road_database is treated
                // as a data texture and never loaded as a base. The data test runs first, so a
                // name containing both strings counts as data.
                if (filename.Contains(DATA_TEXTURE_PREFIX))
                {
                    dataTextures.Add(texpath);
                }
                else if (filename.Contains(TINT_TEXTURE_PREFIX))
                {
                    tintTextures.Add(texpath);
                }
                else
                {
                    baseTextures.Add(texpath);
                }                
            }

            // Ordering by fresh GUIDs shuffles the base textures. The order of TextureEntries, and
            // with it every TextureIndex returned by the pixel queries, can therefore differ from
            // run to run for the same inputs.
            foreach (String basetex in baseTextures.OrderBy(a => Guid.NewGuid()))
            {
                String texturePath = Path.GetDirectoryName(basetex);
                String texFilename = Path.GetFileNameWithoutExtension(basetex);
                String texExtension = Path.GetExtension(basetex);

                // Companion paths are rebuilt from the base path and compared by exact string with
                // the given paths. A companion written with a different separator or extension
                // case is not paired, and so is not loaded.
                String dataFilepath = Path.Combine(texturePath, (texFilename + DATA_TEXTURE_PREFIX + texExtension));
                String tintFilepath = Path.Combine(texturePath, (texFilename + TINT_TEXTURE_PREFIX + texExtension));

                InstanceTextureEntry texEntry = null;
                bool dataFound = false;
                bool tintFound = false;

                if (dataTextures.Contains(dataFilepath))
                {
                    dataFound = true;
                }
                if (tintTextures.Contains(tintFilepath))
                {
                    tintFound = true;
                }
                // tintFound != false is simply tintFound, so this branch runs only when both
                // companions were found.
                if (dataFound && tintFound != false)
                {
                    texEntry = new InstanceTextureEntry(basetex, dataFilepath, tintFilepath);
                }
                else if (dataFound)
                {
                    texEntry = new InstanceTextureEntry(basetex, dataFilepath);
                }
                else if (tintFound)
                {
                    texEntry = new InstanceTextureEntry(basetex, null, tintFilepath);
                }
                else
                {
                    texEntry = new InstanceTextureEntry(basetex);
                }
                TextureEntries.Add(texEntry);
            }

            // Each companion is checked only against its own base texture. The first mismatch
            // returns false and leaves the entries added so far in TextureEntries; the global
            // textures, Width and Height are left as they were.
            foreach (InstanceTextureEntry textureEntry in TextureEntries)
            {
                Int32 height = textureEntry.Texture.Height;
                Int32 width = textureEntry.Texture.Width;

                if (textureEntry.DataTexture != null)
                {
                    if (((textureEntry.DataTexture.Height != height) || (textureEntry.DataTexture.Width != width)))
                    {
                        log.ErrorCtx(LOG_CTX, "Data texture does not match the size of base vegetation texture");
                        log.ErrorCtx(
                            LOG_CTX, 
                            "Vegetation Texture Size - W:{0}, H:{1} --> Data Texture Size - W:{2}, H:{3}",
                            width,
                            height,
                            textureEntry.DataTexture.Width,
                            textureEntry.DataTexture.Height);
                        return false;
                    }
                }
                if (textureEntry.TintTexture != null)
                {
                    if (((textureEntry.TintTexture.Height != height) || (textureEntry.TintTexture.Width != width)))
                    {
                        log.ErrorCtx(LOG_CTX, "Tint texture does not match the size of base vegetation texture.");
                        log.ErrorCtx(
                            LOG_CTX,
                            "Vegetation Texture Size - W:{0}, H:{1} --> Tint Texture Size - W:{2}, H:{3}",
                            width,
                            height,
                            textureEntry.TintTexture.Width,
                            textureEntry.TintTexture.Height);
                        return false;
                    }
                }
            }

            // Global textures are read when a caller asks for global data or tint, or passes index
            // -1. An empty path clears any global texture left from an earlier call.
            if (!String.IsNullOrEmpty(globalTintTexturePath))
            {
                FileStream fileStream = new FileStream(globalTintTexturePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                Bitmap tintTexture;
                using (Bitmap loaded = new System.Drawing.Bitmap(fileStream))
                {
                    tintTexture = new System.Drawing.Bitmap(loaded);
                }
                fileStream.Close();

                this.GlobalTintTexture = tintTexture;
            }
            else
            {
                this.GlobalTintTexture = null;
            }

            if (!String.IsNullOrEmpty(globalDataTexturePath))
            {
                FileStream fileStream = new FileStream(globalDataTexturePath, FileMode.Open, FileAccess.Read);
                Bitmap dataTexture;
                using (Bitmap loaded = new System.Drawing.Bitmap(fileStream))
                {
                    dataTexture = new System.Drawing.Bitmap(loaded);
                }
                fileStream.Close();

                this.GlobalDataTexture = dataTexture;
            }
            else
            {
                this.GlobalDataTexture = null;
            }

            // Width and Height come from the first entry after the shuffle. With no base textures
            // the method fails here, after any global textures have already been loaded.
            InstanceTextureEntry tex = TextureEntries.FirstOrDefault();
            if (tex == null)
            {
                log.ErrorCtx(LOG_CTX, "No textures have been loaded. Aborting.");
                return false;
            }

            this.Width = tex.Texture.Width;
            this.Height = tex.Texture.Height;

            return true;
        }

        /// <summary>
        /// Returns one colour per entry, tagged with its index in TextureEntries. Returns null when
        /// the point is outside the texture or there are no entries.
        /// </summary>
        public ColorReference[] GetVegetationPixel(Int32 x, Int32 y)
        {
            if (x < 0 || x >= this.Width || y < 0 || y >= this.Height)
            {
                return null;
            }

            List<ColorReference> entries = new List<ColorReference>();
            for (int i = 0; i < TextureEntries.Count; i++)
            {
                // Each Bitmap is locked while it is read, because System.Drawing does not support
                // concurrent GetPixel calls on one Bitmap. Locking per bitmap still lets threads
                // read different textures at the same time.
                lock (TextureEntries[i].Texture)
                {
                    entries.Add(new ColorReference(TextureEntries[i].Texture.GetPixel(x, y), i));
                }
            }

            if (entries.Count > 0)
            {
                return entries.ToArray();
            }
            return null;
        }

        /// <summary>
        /// With useGlobalData set and a global texture loaded, returns a single colour tagged -1.
        /// Otherwise it returns one colour per entry that has a data texture, tagged with that
        /// entry's index, so gaps show which bases lack data. Returns null when out of range or
        /// when nothing was read.
        /// </summary>
        public ColorReference[] GetPixelData(Int32 x, Int32 y, Boolean useGlobalData)
        {
            if (x < 0 || x >= Width || y < 0 || y >= Height)
            {
                return null;
            }

            List<ColorReference> entries = new List<ColorReference>();

            // If useGlobalData is true but no global texture is loaded, this falls through to the
            // per-entry data textures instead of returning nothing.
            if (useGlobalData && GlobalDataTexture != null)
            {
                lock (GlobalDataTexture)
                {
                    entries.Add(new ColorReference(GlobalDataTexture.GetPixel(x, y), -1));
                }
            }
            else
            {
                for (int i = 0; i < TextureEntries.Count; i++)
                {
                    if (TextureEntries[i].DataTexture != null)
                    {
                        lock (TextureEntries[i].DataTexture)
                        {
                            entries.Add(new ColorReference(TextureEntries[i].DataTexture.GetPixel(x, y), i));
                        }
                    }
                }
            }

            if (entries.Count > 0)
            {
                return entries.ToArray();
            }
            return null;
        }

        /// <summary>
        /// Uses the same selection as the array-returning GetPixelData, but reads the global and
        /// per-entry tint textures.
        /// </summary>
        public ColorReference[] GetPixelTint(Int32 x, Int32 y, Boolean useGlobalTint)
        {
            if (x < 0 || x >= Width || y < 0 || y >= Height)
            {
                return null;
            }

            List<ColorReference> entries = new List<ColorReference>();
            if (useGlobalTint && GlobalTintTexture != null)
            {
                lock (GlobalTintTexture)
                {
                    entries.Add(new ColorReference(GlobalTintTexture.GetPixel(x, y), -1));
                }
            }
            else
            {
                for (int i = 0; i < TextureEntries.Count; i++)
                {
                    if (TextureEntries[i].TintTexture != null)
                    {
                        lock (TextureEntries[i].TintTexture)
                        {
                            entries.Add(new ColorReference(TextureEntries[i].TintTexture.GetPixel(x, y), i));
                        }
                    }
                }
            }

            if (entries.Count > 0)
            {
                return entries.ToArray();
            }
            return null;
        }

        /// <summary>
        /// An index of -1 reads the global data texture, and 0 to Count-1 read that entry's data
        /// texture; textureIndex must be one of these. Blue is returned when the point is out of
        /// range, the index is too large, or the requested texture is missing, including -1 with no
        /// global texture.
        /// </summary>
        public Color GetPixelData(Int32 x, Int32 y, Int32 textureIndex)
        {
            Color col = Color.Blue;
            if (x < 0 || x >= Width || y < 0 || y >= Height || textureIndex >= TextureEntries.Count)
            {
                return col;
            }

            if (textureIndex == -1 && this.GlobalDataTexture != null)
            {
                
                lock (this.GlobalDataTexture)
                {
                    col = this.GlobalDataTexture.GetPixel(x, y);
                }
                
            }
            else if (textureIndex != -1)
            {
                if (TextureEntries[textureIndex].DataTexture == null)
                {
                    return col;
                }

                lock (TextureEntries[textureIndex].DataTexture)
                {
                    col = TextureEntries[textureIndex].DataTexture.GetPixel(x, y);
                }
            }

            return col;
        }

        /// <summary>
        /// Follows the same index rules as the data overload above, but reads tint textures and
        /// falls back to White.
        /// </summary>
        public Color GetPixelTint(Int32 x, Int32 y, Int32 textureIndex)
        {
            Color col = Color.White;
            if (x < 0 || x >= Width || y < 0 || y >= Height || textureIndex >= TextureEntries.Count)
            {
                return col;
            }

            if (textureIndex == -1 && this.GlobalTintTexture != null)
            {

                lock (this.GlobalTintTexture)
                {
                    col = this.GlobalTintTexture.GetPixel(x, y);
                }

            }
            else if (textureIndex != -1)
            {
                if (TextureEntries[textureIndex].TintTexture == null)
                {
                    return col;
                }

                lock (TextureEntries[textureIndex].TintTexture)
                {
                    col = TextureEntries[textureIndex].TintTexture.GetPixel(x, y);
                }
            }

            return col;
        }
    }

    /// <summary>
    /// A single triangle taken from a BVH bound, with its box, rounded vertices, plane, colour and
    /// material name.
    /// </summary>
    public class OptimisedPrimitive
    {
        /// <summary>
        /// bounding box for this primitive
        /// </summary>
        public BoundingBox3f BoundingBox;

        /// <summary>
        /// array of vertices that this primitive contains
        /// </summary>
        public Vector3f[] Vertices;

        /// <summary>
        /// the normal plane this face is on
        /// </summary>
        public Plane Plane;

        /// <summary>
        /// color of this particular primitive
        /// </summary>
        public Vector4i Color;

        /// <summary>
        /// name of the material that this primitive uses
        /// </summary>
        public string MaterialName;

        public OptimisedPrimitive(BoundingBox3f boundingBox, Vector3f[] vertices, Vector4i color, string materialName)
        {
            this.BoundingBox = boundingBox;
            this.Vertices = vertices;
            // The plane is built from the first three vertices, so the array must hold at least
            // three, and their order decides which way the plane faces.
            this.Plane = new Plane(vertices[0], vertices[1], vertices[2]);
            this.Color = color;
            this.MaterialName = materialName;
        }
    }

    /// <summary>
    /// Wraps a loaded BVH bound and converts its triangle primitives into OptimisedPrimitive
    /// objects; other primitive kinds are skipped.
    /// </summary>
    public class OptimisedBound
    {
        public string SourceFilename;
        public LORVIVIO.Bounds.BVH Bound;
        public List<OptimisedPrimitive> Primitives;

        public OptimisedBound(string sourceFilename, LORVIVIO.Bounds.BVH bound)
        {
            this.SourceFilename = sourceFilename;
            this.Bound = bound;

            this.Primitives = new List<OptimisedPrimitive>();
            for (int i = 0; i < this.Bound.Primitives.Count(); i++)
            {
                // The as cast yields null for any primitive that is not a BVHTriangle, and the
                // null check skips it.
                LORVIVIO.Bounds.BVHTriangle tri = this.Bound.Primitives[i] as LORVIVIO.Bounds.BVHTriangle;
                if (tri != null)
                {
                    BoundingBox3f primBoundsBox = tri.GetBoundingBox(this.Bound.Verts);
                    Vector3f[] primFaceVerts = new Vector3f[3];
                    // Vertices are stored in reverse index order (Index2 first) and snapped with
                    // RoundNearest, so the plane sees the opposite winding to the source triangle.
                    // The bounding box above is taken from Bound.Verts directly, before any
                    // rounding.
                    primFaceVerts[2] = new Vector3f(BoundsProcessing.RoundNearest(Bound.Verts[tri.Index0].Position.X),
                                                    BoundsProcessing.RoundNearest(Bound.Verts[tri.Index0].Position.Y),
                                                    BoundsProcessing.RoundNearest(Bound.Verts[tri.Index0].Position.Z));
                    primFaceVerts[1] = new Vector3f(BoundsProcessing.RoundNearest(Bound.Verts[tri.Index1].Position.X),
                                                    BoundsProcessing.RoundNearest(Bound.Verts[tri.Index1].Position.Y),
                                                    BoundsProcessing.RoundNearest(Bound.Verts[tri.Index1].Position.Z));
                    primFaceVerts[0] = new Vector3f(BoundsProcessing.RoundNearest(Bound.Verts[tri.Index2].Position.X),
                                                     BoundsProcessing.RoundNearest(Bound.Verts[tri.Index2].Position.Y),
                                                     BoundsProcessing.RoundNearest(Bound.Verts[tri.Index2].Position.Z));

                    // Find the palette colour for this primitive
                    string materialName = this.Bound.Materials[tri.MaterialIndex];
                    LORVIVIO.Bounds.BVHMaterial materialInfo = new LORVIVIO.Bounds.BVHMaterial(materialName);
                    Vector4i colour = new Vector4i(255, 255, 255, 255);
                    // PaletteIndex is one-based, with 0 meaning no palette entry. An index of 3
                    // picks MaterialColours[2], while 0 or an empty colour list leaves opaque
                    // white (255,255,255,255).
                    if ((materialInfo.PaletteIndex > 0) &&
                        (Bound.MaterialColours.Count() > 0))
                    {
                        colour = Bound.MaterialColours[materialInfo.PaletteIndex - 1];
                    }

                    // Split always yields at least one element, so the name becomes the lowercase
                    // text before the first '|': Grass|Soft becomes grass. The palette lookup
                    // above uses the full, unsplit name.
                    string[] sectors = materialName.Split(
                        new char[] { '|' }
                        );
                    if (sectors.Length > 0)
                    {
                        materialName = sectors[0].ToLower();
                    }

                    OptimisedPrimitive prim = new OptimisedPrimitive(primBoundsBox, primFaceVerts, colour, materialName);
                    // Primitives whose plane comes out with all four components zero are left out
                    // of Primitives.
                    if (prim.Plane.X != 0 || prim.Plane.Y != 0 || prim.Plane.Z != 0 || prim.Plane.W != 0)
                    {
                        this.Primitives.Add(prim);
                    }                    
                }
            }
        }

        /// <summary>
        /// Tests only X and Y against the whole bound's box, inclusive at both ends. Z is ignored,
        /// so any point above or below the footprint counts as inside.
        /// </summary>
        public bool Intersect(Vector3f point)
        {
            return Bound.Bounds.Min.X <= point.X && point.X <= Bound.Bounds.Max.X && 
                    Bound.Bounds.Min.Y <= point.Y && point.Y <= Bound.Bounds.Max.Y;
        }
    }

    /// <summary>
    /// A two-float vector that XmlSerializer writes as X and Y attributes on its element.
    /// </summary>
    public class BoundsVector
    {
        [XmlAttribute()]
        public float X;
        [XmlAttribute()]
        public float Y;
    }

    /// <summary>
    /// Lets a Color go through XmlSerializer as one Value attribute holding an HTML colour string;
    /// the wrapper defaults to black.
    /// </summary>
    public class XmlColor
    {
        private Color color_ = Color.Black;
        public XmlColor()
        {
        }

        public XmlColor(Color c)
        {
            color_ = c;
        }

        public Color ToColor()
        {
            return color_;
        }

        public void FromColor(Color c)
        {
            color_ = c;
        }

        /// <summary>
        /// Converting a null XmlColor throws a NullReferenceException, since ToColor is called on
        /// it.
        /// </summary>
        public static implicit operator Color(XmlColor x)
        {
            return x.ToColor();
        }

        public static implicit operator XmlColor(Color c)
        {
            return new XmlColor(c);
        }

        [XmlAttribute]
        public string Value
        {
            get
            {
                // ColorTranslator.ToHtml writes a name for named colours and #RRGGBB otherwise, so
                // alpha is not kept through a save and load.
                return ColorTranslator.ToHtml(color_);
            }
            set
            {
                // Any string that FromHtml cannot parse yields black instead of failing the whole
                // deserialisation.
                try
                {
                    color_ = ColorTranslator.FromHtml(value);
                }
                catch (Exception)
                {
                    color_ = Color.Black;
                }
            }
        }
    }
} // LORVIVIO.Pipeline.Services.InstancePlacement namespace
