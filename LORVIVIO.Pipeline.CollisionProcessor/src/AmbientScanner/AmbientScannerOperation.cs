/*
 * Runs the ambient-scan collision task. It splits the XY extent of all input bound objects into
 * square cells and records which objects touch each cell. It then tests every cell against the
 * configured event searches and writes the flagged cells to an XML meta file and a debug bitmap.
 * Run calls Initialise, LoadGridCells, RunEventSearches and SerializeOutputCells in that order,
 * passing one Grid along. LoadGridCells either builds that grid through GenerateGridCells and
 * ExpandFor, or reloads it from a cache file keyed on the input file names.
 */
using LORVIVIO.Configuration;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Base.Math;
using LORVIVIO.Base.Security.Cryptography;
using LORVIVIO.Bounds;
using LORVIVIO.Metadata.Data;
using LORVIVIO.Metadata.Model;
using LORVIVIO.Metadata.Parser;
using LORVIVIO.Pipeline.CollisionProcessor.AmbientScanner.EventSearches;
using LORVIVIO.Pipeline.Services.CollisionProcessor;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace LORVIVIO.Pipeline.CollisionProcessor.AmbientScanner
{
    /// <summary>
    /// Ambient Scanner operation.
    /// </summary>
    internal class AmbientScannerOperation
        : CollisionProcessorOperationBase, ICollisionProcessorOperation 
    {
        #region Constants
        /// <summary>
        /// Name of the structure definition used to parse the task configuration file, and also the
        /// name of the root member read from the parsed data.
        /// </summary>
        private static readonly String CONFIG_STRUCTURE = "AmbientScannerConfiguration";
        /// <summary>
        /// Members read from that root structure: the cell edge length in metres and the array of
        /// event searches.
        /// </summary>
        private static readonly String CONFIG_GRIDSIZE = "GridSize";
        private static readonly String CONFIG_ARRAYSEARCHES = "EventSearches";

        /// <summary>
        /// Member names inside each event-search entry: the event enum whose string form is flagged
        /// on matching cells, its array of criteria, and the search type enum held by each
        /// criterion.
        /// </summary>
        private static readonly String EVENT_EVENTNAME = "Event";
        private static readonly String EVENT_SEARCHCRITERIA = "SearchCriteria";
        private static readonly String EVENT_SEARCHTYPE = "SearchType";
        #endregion // Constants

        #region Member Data
        /// <summary>
        /// Parsed structure definitions, built on the first Initialise call and kept for the life
        /// of this instance.
        /// </summary>
        private StructureDictionary structureDictionary;
        #endregion // Member Data

        #region Constructor
        /// <summary>
        /// Construct an Ambient Scanner operation.
        /// </summary>
        public AmbientScannerOperation()
            : base(Operation.AmbientScan)
        {
        }
        #endregion // Constructor

        #region Controller Methods
        /// <summary>
        /// Returns false at once for a task of another operation. Otherwise each step's result is
        /// combined with &amp;=, which does not short-circuit, so event searches and serialization
        /// still run after an earlier step has reported failure; the final value is true only if
        /// every step succeeded.
        /// </summary>
        public override bool Run(CommandOptions options, IUniversalLog log, CollisionProcessorTask task, 
            IEnumerable<String> inputFiles, IEnumerable<BNDFile> inputAssets, bool rebuild)
        {
            if (!task.Operation.Equals(this.Operation))
                return (false);

            bool result = true;
            result &= Initialise(options, log);

            // Check if the configuration file exists.
            if (!File.Exists(task.ConfigFilename))
            {
                log.Error("Task configuration file: {0} does not exist.  Aborting.", task.ConfigFilename);
                return (false);
            }

            // Load the configuration file.
            log.Message("Loading: {0}.", task.ConfigFilename);
            // The configuration file is parsed against the structure definition loaded by
            // Initialise.
            Structure structureDef = this.structureDictionary[CONFIG_STRUCTURE];
            MetaFile configData = new MetaFile(task.ConfigFilename, structureDef);
            
            Grid grid;
            result &= LoadGridCells(log, options.Branch, 
                task, configData, inputFiles, inputAssets, rebuild, out grid);
            result &= RunEventSearches(log, configData, ref grid);

            if (!result)
                log.Error("Failed to run event searches.  See errors above.");

            log.Message("Serializing grid output cells");
            result &= SerializeOutputCells(log, options.Branch, task, ref grid);

            if (!result)
                log.Error("Failed to serialize output cells.");
            
            return (result);
        }
        #endregion // Controller Methods

        #region Private Methods
        /// <summary>
        /// Loads structure definitions from the branch's definitions only on the first call; later
        /// calls return true without reloading. Returns false if the loaded definitions lack the
        /// configuration structure.
        /// </summary>
        private bool Initialise(CommandOptions options, IUniversalLog log)
        {
            if (null == this.structureDictionary)
            {
                this.structureDictionary = new StructureDictionary();
                this.structureDictionary.Load(options.Branch, options.Branch.Definitions);
                if (!this.structureDictionary.ContainsKey(CONFIG_STRUCTURE))
                {
                    log.Error("No PSC for '{0}'.  Internal error.", CONFIG_STRUCTURE);
                    return (false);
                }
            }
            return (true);
        }

        private bool LoadGridCells(IUniversalLog log, IBranch branch, CollisionProcessorTask task, MetaFile configData, 
                IEnumerable<String> inputFiles, IEnumerable<BNDFile> inputAssets, bool rebuild,
                out Grid grid)
        {
            bool result = true;

            // Calculate the hash of filenames involved, cache in cache/ folder.
            // If none of the input files are newer than the cache we'll load it up
            // and save ourselves some time serializing.
            String[] inputFilesArray = inputFiles.ToArray();
            // The cache key hashes the comma-joined input file names, so it follows the set and
            // order of names, not file contents; inputs a.zip then b.zip hash the string
            // "a.zip,b.zip", which differs from the string for b.zip then a.zip.
            uint inputFilesHash = OneAtATime.ComputeHash(String.Join(",", inputFilesArray));
            String cache = Path.Combine("$(cache)", "maps", "$(branch)", "ambient_scanner", 
                String.Format("{0}.xml", inputFilesHash));
            // Subst replaces the $(cache) and $(branch) tokens with branch environment values
            // before the path is made absolute.
            cache = Path.GetFullPath(branch.Environment.Subst(cache));
            DateTime inputLatestModTime = GetFilesLatestModTime(inputFilesArray);
            DateTime cacheLatestModTime = GetFilesLatestModTime(cache);

            // The grid is regenerated when rebuild is set or when IsLaterThan reports the newest
            // input as later than the cache; otherwise the saved grid is reused and bound objects
            // are not bucketed again.
            if (rebuild || inputLatestModTime.IsLaterThan(cacheLatestModTime))
            {
                log.Message("Generating grid cells.");
                result &= GenerateGridCells(log, task, configData, inputAssets, 
                    out grid);
                if (!result)
                {
                    log.Error("Failed to generate grid cells.  Aborting.");
                    return (result);
                }

                log.Message("Saving grid cells to cache file: {0}.", cache);
                String cacheDir = Path.GetDirectoryName(cache);
                if (!Directory.Exists(cacheDir))
                    Directory.CreateDirectory(cacheDir);
                Grid.Save(grid, cache);
            }
            else
            {
                log.Message("Loading grid from cache file: {0}.", cache);
                grid = Grid.Load(cache);
            }
            // Runs on both the generated and the cached path, so output cells are prepared before
            // the event searches flag them.
            grid.InitializeOutputCells();
            return (result);
        }

        private bool RunEventSearches(IUniversalLog log, MetaFile configData, ref Grid grid)
        {
            bool result = true;
            StructureTunable config = (configData.Members[CONFIG_STRUCTURE] as StructureTunable);
            float gridsize = (config.Members[CONFIG_GRIDSIZE] as FloatTunable).Value;
            ArrayTunable arraySearches = (config.Members[CONFIG_ARRAYSEARCHES] as ArrayTunable);
            foreach ( ITunable tunable in arraySearches.Items )
            {
                StructureTunable search = (tunable as StructureTunable);
                 result &= RunEventSearch(log, search, ref grid);
            }
            return (result);
        }

        /// <summary>
        /// Flags the event on each cell that has valid bounds and passes every criterion of this
        /// entry, combined with AND. An unrecognised search type only logs a warning and leaves the
        /// outcome unchanged, and an entry with no criteria flags every cell with valid bounds. A
        /// new search object is created for each criterion and cell.
        /// </summary>
        private bool RunEventSearch(IUniversalLog log, StructureTunable eventSearch, ref Grid grid)
        {
            EnumTunable eventEnum = (eventSearch.Members[EVENT_EVENTNAME] as EnumTunable);
            int eventValue = (int)eventEnum.Value;
            String eventName = eventEnum.ValueAsString;
            log.Message("Running Event Search : {0}", eventName);
            ArrayTunable searchCriteria = (eventSearch.Members[EVENT_SEARCHCRITERIA] as ArrayTunable);
            
            IEnumerable<InputCell> gridCells = grid.GridCellList;
            foreach (InputCell gridCell in gridCells)
            {

                bool runSearch = true;

                if ( gridCell.HasValidBounds() )
                {
                    foreach (ITunable tunable in searchCriteria.Items)
                    {
                        PointerTunable criteriaObject = (tunable as PointerTunable);
                        // Each criterion is reached through a pointer member whose value is the
                        // criterion structure.
                        StructureTunable criteria = (criteriaObject.Value as StructureTunable);
                        String searchType = (criteria.Members[EVENT_SEARCHTYPE] as EnumTunable).ValueAsString;

                        switch (searchType)
                        {
                            case "SearchDef_UseHeightMinimum":
                                MinimumHeightSearch heightMinSearch = new MinimumHeightSearch();
                                runSearch &= heightMinSearch.RunSearch(criteria, gridCell, ref grid);
                                break;
                            case "SearchDef_UseHeightMaximum":
                                MaximumHeightSearch heightMaxSearch = new MaximumHeightSearch();
                                runSearch &= heightMaxSearch.RunSearch(criteria, gridCell, ref grid);
                                break;
                            case "SearchDef_UseSlopeMinimum":
                                MinimumSlopeSearch slopeMinSearch = new MinimumSlopeSearch();
                                runSearch &= slopeMinSearch.RunSearch(criteria, gridCell, ref grid);
                                break;
                            case "SearchDef_UseSlopeMaximum":
                                MaximumSlopeSearch slopeMaxSearch = new MaximumSlopeSearch();
                                runSearch &= slopeMaxSearch.RunSearch(criteria, gridCell, ref grid);
                                break;
                            case "SearchDef_UseBoundMaterialIncludes":
                                BoundMaterialIncludesSearch materialIncludes = new BoundMaterialIncludesSearch();
                                runSearch &= materialIncludes.RunSearch(criteria, gridCell, ref grid);
                                break;
                            case "SearchDef_UseBoundMaterialExcludes":
                                BoundMaterialExcludesSearch materialExcludes = new BoundMaterialExcludesSearch();
                                runSearch &= materialExcludes.RunSearch(criteria, gridCell, ref grid);
                                break;
                            default:
                                log.Warning("Invalid search type: {0}", searchType);
                                break;
                        }
                    }
                }
                else
                {
                    runSearch = false;
                }   

                if (runSearch)
                {
                    // The event is recorded by its enum string, not by its numeric value.
                    grid.FlagSearchEvent(gridCell, eventName);
                }
            }

            return (true);
        }

        /// <summary>
        /// Writes the grid beside the task's output asset: for a configuration named scan.meta the
        /// XML goes to scan.pso.meta and the debug image to scan.bmp, both in the substituted
        /// output directory, which is created if missing.
        /// </summary>
        private bool SerializeOutputCells(IUniversalLog log, IBranch branch, CollisionProcessorTask task, ref Grid grid)
        {

            String fileName = Path.GetFileNameWithoutExtension(task.ConfigFilename);
            String psoFilename = Path.Combine(task.OutputAsset, fileName + ".pso.meta");
            psoFilename = branch.Environment.Subst(psoFilename);
            String psoDir = Path.GetDirectoryName(psoFilename);
            if (!Directory.Exists(psoDir))
            {
                Directory.CreateDirectory(psoDir);
            }

            // The root BoundsCellData element holds the grid's Z range followed by the grid and
            // output-cell elements that Grid builds.
            XDocument xDocument = new XDocument(
                new XElement("BoundsCellData",
                    new XElement("MinZ", grid.MinZ),
                    new XElement("MaxZ", grid.MaxZ),
                    grid.ToGridXElement(),
                    grid.ToOutputCellXElement()
                )
            );
            xDocument.Save(psoFilename);

            String outBitmap = Path.Combine(psoDir, fileName + ".bmp");
            grid.GenerateDebugImage(outBitmap);

            return true;
        }

        /// <summary>
        /// Builds the grid from scratch. The combined bounds of the input assets are snapped
        /// outward to multiples of gridsize and split into numWidth by numHeight cells. Each cell
        /// receives every bound object whose overall box overlaps it in XY. BuildCellList is called
        /// once, after all cells have been added.
        /// </summary>
        private bool GenerateGridCells(IUniversalLog log, CollisionProcessorTask task, MetaFile configData, IEnumerable<BNDFile> inputAssets, 
            out Grid grid)
        {
            StructureTunable config = (configData.Members[CONFIG_STRUCTURE] as StructureTunable);
            float gridsize = (config.Members[CONFIG_GRIDSIZE] as FloatTunable).Value;

            // Find bounds 2D cover for all the input bound objects we've been given.
            BoundingBox3f covers = new BoundingBox3f();
            foreach (BNDFile bndAsset in inputAssets)
            {
                ExpandFor(log, bndAsset.BoundObject, covers);
            }
            log.Message("Loaded bounds covers: {0} to {1}.", covers.Min, covers.Max);

            // Rounding off bounds region to nearest cell size.
            Vector2f covers2DMin = new Vector2f(
                covers.Min.X % gridsize != 0 ? (float)Math.Floor(covers.Min.X / gridsize) * gridsize : covers.Min.X,
                covers.Min.Y % gridsize != 0 ? (float)Math.Floor(covers.Min.Y / gridsize) * gridsize : covers.Min.Y);
            Vector2f covers2DMax = new Vector2f(
                covers.Max.X % gridsize != 0 ? covers.Max.X + (gridsize - covers.Max.X % gridsize) : covers.Max.X,
                covers.Max.Y % gridsize != 0 ? covers.Max.Y + (gridsize - covers.Max.Y % gridsize) : covers.Max.Y);

            // Both ends now sit on multiples of gridsize, so the division gives the cell count
            // along each axis, truncated by the int cast.
            int numWidth = (int)((covers2DMax.X - covers2DMin.X) / gridsize);
            int numHeight = (int)((covers2DMax.Y - covers2DMin.Y) / gridsize);
            BoundingBox2f covers2D = new BoundingBox2f(covers2DMin, covers2DMax);
            log.Message("Rounded 2D bounds for cell size of {0} m: {1} to {2} ({3} x {4} cells).", 				            
                gridsize, covers2DMin, covers2DMax, numWidth, numHeight);

            grid = new Grid(covers2DMin, covers2DMax, gridsize, numWidth, numHeight);

            List<InputCell> finalCells = new List<InputCell>();
            using (ProfileContext ctx = new ProfileContext(log, "Creating cells and bucketing Bound Objects."))
            {
                for (int x = 0; x < numWidth; x++)
                {
                    for (int y = 0; y < numHeight; y++)
                    {
                        // Cells span the full float Z range, so the overlap test below depends
                        // only on X and Y.
                        Vector3f vMin = new Vector3f(covers2DMin.X + x * gridsize, covers2DMin.Y + y * gridsize, float.MinValue);
                        Vector3f vMax = new Vector3f(covers2DMin.X + (x + 1) * gridsize, covers2DMin.Y + (y + 1) * gridsize, float.MaxValue);
                        BoundingBox3f cell = new BoundingBox3f(vMin, vMax);
                        InputCell newCell = new InputCell(x, y, cell);
                        foreach (BNDFile bndAsset in inputAssets)
                        {
                            // Each asset's box is rebuilt from its bound object for every cell,
                            // using the same ExpandFor rules as the overall extent.
                            BoundingBox3f check = new BoundingBox3f();
                            ExpandFor(log, bndAsset.BoundObject, check);
                            // The asset is bucketed if either box intersects the other or if the
                            // cell contains either corner of the asset's box; an asset spanning
                            // several cells is added to each of them.
                            if (check.Intersects(cell) || cell.Intersects(check) || cell.Contains(check.Min, false) || cell.Contains(check.Max, false))
                            {
                                newCell.AddBoundObject(bndAsset.BoundObject);
                            }
                        }
                        // Freeze is called only after all of this cell's bound objects have been
                        // added, and before the cell is stored in its x, y slot.
                        newCell.Freeze();
                        grid.AddGridCell(newCell, x, y);
                    }
                }
            }
            grid.BuildCellList();
            return true;
        }

        /// <summary>
        /// Calls Expand on box for the extent of boundObj. Composites recurse into each child, BVH
        /// and geometry objects use their Bounds, and a box adds two opposite corners: centroid
        /// (0,0,0) with size (2,4,6) gives (-1,-2,-3) and (1,2,3). Any other type logs an error and
        /// adds nothing.
        /// </summary>
        private void ExpandFor(IUniversalLog log, BoundObject boundObj, BoundingBox3f box)
        {
            if (boundObj is Composite)
            {
                Composite composite = (Composite)boundObj;
                foreach (CompositeChild child in composite.Children)
                {
                    ExpandFor(log, child.BoundObject, box);
                }
            }
            else if (boundObj is BVH)
            {
                BVH bvh = (BVH)boundObj;
                box.Expand(bvh.Bounds);
            }
            else if (boundObj is Geometry)
            {
                Geometry geometry = (Geometry)boundObj;
                box.Expand(geometry.Bounds);
            }
            else if (boundObj is Box)
            {
                Box b = (Box)boundObj;
                Vector3f halfsize = b.Size / 2;
                box.Expand(b.Centroid - halfsize);
                box.Expand(b.Centroid + halfsize);
            }
            else
            {
                log.Error("Unsupported bound object type: {0}.  Internal error.",
                    boundObj.GetType().ToString());
            }

        }
        #endregion // Private Methods
    } // AmbientScannerOperation
}
