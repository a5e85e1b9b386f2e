namespace LORVIVIO.Pipeline.CollisionProcessor.AmbientScanner
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml;
    using System.Xml.Linq;
    using System.Runtime.Serialization;
    using global::LORVIVIO.Base.Math;

    /// <summary>
    /// <para>
    /// The ambient scanner grid, used to represent data about a region
    /// of the game world.
    /// </para>
    /// <para>
    /// This grid consists of cells, each of which represent a forward/
    /// width/height area. Each cell contains data about the height min/
    /// max in the representable area.
    /// </para>
    /// </summary>
    /// <remarks>
    /// DataContract is serialised and used in the IDW pipeline.
    /// </remarks>
    [DataContract]
    public class Grid
    {
        #region Constants
        /// <summary>
        /// Element names written by ToGridXElement. Anything that reads that XML depends on them.
        /// </summary>
        private static readonly string MIN_X = "MinX";
        private static readonly string MAX_X = "MaxX";
        private static readonly string MIN_Y = "MinY";
        private static readonly string MAX_Y = "MaxY";
        private static readonly string CELL_DIM_X = "CellDimX";
        private static readonly string CELL_DIM_Y = "CellDimY";
        private static readonly string NUM_CELLS = "NumCells";
        #endregion // Constants

        #region Properties
        /// <summary>
        /// The maximum expanse of the grid in the X/Y plane.
        /// </summary>
        [DataMember]
        public Vector2f Max { get; private set; }

        /// <summary>
        /// The minimum expanse of the grid in the X/Y plane.
        /// </summary>
        [DataMember]
        public Vector2f Min { get; private set; }

        /// <summary>
        /// The highest Z coordinate of any cell in the grid.
        /// </summary>
        [DataMember]
        public float MaxZ { get; private set; }

        /// <summary>
        /// The lowest Z coordinate of any cell in the grid.
        /// </summary>
        [DataMember]
        public float MinZ { get; private set; }

        /// <summary>
        /// The number of cells in the X axis
        /// </summary>
        [DataMember]
        public int Width { get; private set; }

        /// <summary>
        /// The number of cells in the Y axis
        /// </summary>
        [DataMember]
        public int Height { get; private set; }

        /// <summary>
        /// The width/length of each cell in the grid.
        /// </summary>
        [DataMember]
        public float CellDimension { get; private set; }

        /// <summary>
        /// Total number of cells in the grid.
        /// </summary>
        [DataMember]
        public int NumCells { get; private set; }

        /// <summary>
        /// The collection of individual cells of the grid.
        /// </summary>
        [DataMember]
        public List<InputCell> GridCellList { get; private set; }

        /// <summary>
        /// Access to the grid cells as a 2d representation
        /// </summary>
        public InputCell[,] GridCells { get; private set; }

        /// <summary>
        /// Access to the grid cells which is used for the output
        /// </summary>
        public OutputCellCollection OutputCells { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Used during deserialization for output file
        /// </summary>
        public Grid()
        {
            // These defaults are not applied during deserialization. DataContractSerializer builds
            // the object without running a constructor, so only the stored members are filled in.
            Max = new Vector2f(0, 0);
            Min = new Vector2f(0, 0);
            MaxZ = 0;
            MinZ = 0;
            CellDimension = 1.0f;
            NumCells = 0;
            Width = 0;
            Height = 0;

            // GridCells is left null here. ReloadCellGrid creates it from Width and Height.
            GridCellList = new List<InputCell>();
        }

        public Grid(Vector2f gridMin, Vector2f gridMax, float cellDimension, int width, int height)
        {
            Max = gridMax;
            Min = gridMin;
            // Sentinels set so that the first AddGridCell call replaces both bounds.
            MaxZ = float.MinValue;
            MinZ = float.MaxValue;
            Width = width;
            Height = height;
            CellDimension = cellDimension;
            // For example, width 4 and height 3 give 12 cells. The list stays empty until
            // BuildCellList runs.
            NumCells = width * height;

            GridCells = new InputCell[width, height];

            GridCellList = new List<InputCell>();
        }
        #endregion // Constructor(s)

        #region Static Controller Methods
        /// <summary>
        /// Static method for deserializing a grid file.
        /// </summary>
        /// <param name="filename">Filename to read from.</param>
        /// <returns>Grid object initalised from data from the filename.</returns>
        public static Grid Load(String filename)
        {
            using (FileStream fs = File.OpenRead(filename))
            {
                return Load(fs);
            }
        }

        /// <summary>
        /// Static method for deserializing a grid file.
        /// </summary>
        /// <param name="stream">Stream to read from.</param>
        /// <returns>Grid object initalised from data from the stream.</returns>
        public static Grid Load(Stream stream)
        {
            // Default quotas apply, so very large grid files can exceed the reader limits and fail
            // to load.
            using (XmlDictionaryReader reader = XmlDictionaryReader.CreateTextReader(stream, new XmlDictionaryReaderQuotas()))
            {
                DataContractSerializer serializer = new DataContractSerializer(typeof(Grid));
                // Passing true makes ReadObject check that the root element name matches Grid.
                Grid grid = (Grid)serializer.ReadObject(reader, true);
                // Needed because GridCells is not a data member and is null after reading.
                grid.ReloadCellGrid();
                return grid;
            }
        }

        /// <summary>
        /// Static method for serializing a grid file.
        /// </summary>
        /// <param name="grid">Grid to serialize.</param>
        /// <param name="filename">Filename to write to.</param>
        public static void Save(Grid grid, String filename)
        {
            using (FileStream fs = File.Create(filename))
            {
                Save(grid, fs);
            }
        }

        /// <summary>
        /// Static method for serializing a grid file.
        /// </summary>
        /// <param name="grid">Grid to serialize.</param>
        /// <param name="stream">Stream to write to.</param>
        public static void Save(Grid grid, Stream stream)
        {
            // Only the DataMember properties are written. GridCells and OutputCells are rebuilt or
            // recreated after load.
            DataContractSerializer serializer = new DataContractSerializer(typeof(Grid));
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            using (XmlWriter writer = XmlWriter.Create(stream, settings))
            {
                serializer.WriteObject(writer, grid);
            }
        }
        #endregion // Controller Methods

        #region Public Grid Methods
        /// <summary>
        /// Rebuilds the grid cell 2d array representation from the cell list
        /// </summary>
        public void ReloadCellGrid()
        {
            // Reuses an existing array, so cells already present that are not in the list stay in
            // place.
            if (GridCells == null)
                GridCells = new InputCell[Width, Height];

            if (GridCellList.Count > 0)
            {
                foreach (InputCell cell in GridCellList)
                {
                    // Each cell's X and Y must lie within Width and Height, otherwise this throws.
                    GridCells[cell.X, cell.Y] = cell;
                }
            }
        }

        /// <summary>
        /// Generates the base output cells for the search result output.
        /// </summary>
        public void InitializeOutputCells()
        {
            // Must run before FlagSearchEvent, ToOutputCellXElement or GenerateDebugImage, which
            // all use OutputCells.
            OutputCells = new OutputCellCollection(GridCellList);
        }

        /// <summary>
        /// Sets the search result flag for a given cell
        /// </summary>
        public void FlagSearchEvent(InputCell inputCell, string searchEventEnumString)
        {
            OutputCell currentOutputCell = null;
            OutputCells.Find(inputCell, ref currentOutputCell);
            // A cell with no matching output cell is silently ignored.
            if (currentOutputCell != null)
            {
                currentOutputCell.SearchResults.Add(searchEventEnumString);
            }
        }

        /// <summary>
        /// Add a new cell to the grid class.
        /// </summary>
        public void AddGridCell(InputCell cell, int x, int y)
        {
            // Only the array is updated. GridCellList stays unchanged until BuildCellList runs.
            GridCells[x, y] = cell;

            // Tracks the overall height range later used by QuantizeHeights.
            if (cell.MaximumHeight > MaxZ) { MaxZ = cell.MaximumHeight; }
            if (cell.MinimumHeight < MinZ) { MinZ = cell.MinimumHeight; }
        }

        /// <summary>
        /// Gets the grid cell at a given position.
        /// </summary>
        public InputCell GetGridCell(int x, int y)
        {
            // Out-of-range coordinates return null, which lets radius scans run past the grid
            // edges.
            if (x < 0 || x >= this.Width) { return null; }
            if (y < 0 || y >= this.Height) { return null; }
            return GridCells[x, y];
        }

        /// <summary>
        /// Builds a non-2d list of all the grid cells
        /// </summary>
        public void BuildCellList()
        {
            // Appends without clearing, so a second call adds duplicates. Empty array slots are
            // added as null.
            for (int x = 0; x < GridCells.GetLength(0); x++)
            {
                for (int y = 0; y < GridCells.GetLength(1); y++)
                {
                    GridCellList.Add(GridCells[x, y]);
                }
            }
        }

        /// <summary>
        /// Queries a grid to find all cells within a radius of units from a given cell.
        /// </summary>
        public void GetCellsInRadius(float radius, InputCell searchCell, out IEnumerable<InputCell> cells)
        {
            List<InputCell> cellList = new List<InputCell>();

            // A zero radius returns only the search cell, without a grid lookup.
            if (radius == 0)
            {
                cellList.Add(searchCell);
            }
            else
            {
                int xPivot = searchCell.X;
                int yPivot = searchCell.Y;

                // Find the range of grid cells to loop over.
                int xyRange = (int)Math.Ceiling(radius / CellDimension);

                // Check grid cells within the range to find the closest radius.
                for (int x = xPivot - xyRange; x <= xPivot + xyRange; x++)
                {
                    for (int y = yPivot - xyRange; y <= yPivot + xyRange; y++)
                    {
                        // Attempt to pull cells from the grid.
                        InputCell inputCell = GetGridCell(x, y);
                        if (inputCell != null)
                        {
                            // The search cell itself falls inside the square, so it is always
                            // included.
                            cellList.Add(inputCell);
                        }
                    }
                }
            }

            cells = cellList;
        }

        /// <summary>
        /// Converts the grid object to an XElement.
        /// </summary>
        public XElement ToGridXElement()
        {
            // The grid has a single CellDimension, so it is written as both CellDimX and CellDimY.
            XElement gridXml = new XElement("Grid",
                new XElement(MIN_X,
                    new XAttribute("value", this.Min.X)),
                new XElement(MAX_X,
                    new XAttribute("value", this.Max.X)),
                new XElement(MIN_Y,
                    new XAttribute("value", this.Min.Y)),
                new XElement(MAX_Y,
                    new XAttribute("value", this.Max.Y)),
                new XElement(CELL_DIM_X,
                    new XAttribute("value", this.CellDimension)),
                new XElement(CELL_DIM_Y,
                    new XAttribute("value", this.CellDimension)),
                new XElement(NUM_CELLS,
                    new XAttribute("value", this.NumCells)));
            return gridXml;
        }

        /// <summary>
        /// Converts an output cell to an XElement.
        /// </summary>
        /// <returns>A list of all of the events found for a cell converted to XML format.</returns>
        public XElement ToOutputCellXElement()
        {
            // Determine the band identifiers that each output cell belongs to
            OutputCells.QuantizeHeights(GridCellList, MinZ, MaxZ);

            // Holds one CellData element per output cell, in the order OutputCells enumerates
            // them.
            return new XElement("TaskList",
                from cell in this.OutputCells
                select cell.ToXElement("CellData"));
        }

        /// <summary>
        /// Used for debugging only. Generates an image which shows the search results for each cell.
        /// </summary>
        /// <param name="filename">The desired output filename.</param>
        public void GenerateDebugImage(string filename)
        {
            // Each cell is drawn CellDimension pixels wide, truncated to an int. A CellDimension
            // below 1 gives a zero-sized bitmap, and the Bitmap constructor throws.
            System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(Width * (int)CellDimension, Height * (int)CellDimension);
            System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(bitmap);

            System.Drawing.Brush brush = new System.Drawing.SolidBrush(System.Drawing.Color.White);
            System.Drawing.Pen pen = new System.Drawing.Pen(brush, 1.0f);

            for (int x = 0; x < Width; ++x)
            {
                graphics.DrawLine(pen, new System.Drawing.Point(x * (int)CellDimension, 0), new System.Drawing.Point(x * (int)CellDimension, Height * (int)CellDimension));
            }

            for (int y = 0; y < Height; ++y)
            {
                graphics.DrawLine(pen, new System.Drawing.Point(0, y * (int)CellDimension), new System.Drawing.Point(Width * (int)CellDimension, y * (int)CellDimension));
            }

            foreach (InputCell cell in GridCellList)
            {
                int x = cell.X * (int)CellDimension + 1;
                // Y is flipped so that cell row 0 is drawn at the bottom of the image.
                int y = (Height - 1 - cell.Y) * (int)CellDimension + 1;

                // The +1 offset and -1 size leave the one-pixel grid lines visible between cells.
                System.Drawing.Rectangle rectangle = new System.Drawing.Rectangle(x, y, (int)CellDimension - 1, (int)CellDimension - 1);

                // Pre-trace
                if (!cell.HasValidBounds())
                {
                    System.Drawing.Brush yellow = new System.Drawing.SolidBrush(System.Drawing.Color.Yellow);
                    graphics.FillRectangle(yellow, rectangle);
                }
                else
                {
                    OutputCell outputCell = null;
                    OutputCells.Find(cell, ref outputCell);
                    // Red marks cells that have at least one search result, or no output cell at
                    // all. Valid cells with no results keep the background colour.
                    if (outputCell == null || outputCell.SearchResults.Count > 0)
                    {
                        System.Drawing.Brush red = new System.Drawing.SolidBrush(System.Drawing.Color.Red);
                        graphics.FillRectangle(red, rectangle);
                    }
                }
            }

            // The file is always written as BMP, whatever extension the filename has.
            bitmap.Save(filename, System.Drawing.Imaging.ImageFormat.Bmp);
        }
        #endregion // Public Grid Methods
    }
} // LORVIVIO.Pipeline.CollisionProcessor.AmbientScanner namespace
