using LORVIVIO.Base.Math;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace LORVIVIO.Pipeline.CollisionProcessor.AmbientScanner
{
    /// <summary>
    /// OutputCell class.  Encapsulates the input/output for a given cell.  This is intended to be used
    /// as a part of an OutputCellCollection.
    /// </summary>
    public class OutputCell
    {
        /// <summary>
        /// These element names make up the written XML layout. Changing them changes the output
        /// format.
        /// </summary>
        static readonly string MINIMUM_HEIGHT   = "MinHeight";
        static readonly string MAXIMUM_HEIGHT   = "MaxHeight";
        static readonly string CELL_X           = "CellX";
        static readonly string CELL_Y           = "CellY";
        static readonly string SEARCH_RESULTS   = "SearchResults";

        /// <summary>
        /// Reference to corresponding input cell.
        /// </summary>
        public InputCell Cell { get; private set; }

        /// <summary>
        /// Quantized minimum height.
        /// </summary>
        public Byte QuantizedMinimumHeight { get; set; }

        /// <summary>
        /// Quantized maximum height.
        /// </summary>
        public Byte QuantizedMaximumHeight { get; set; }

        /// <summary>
        /// Resulting search results.
        /// </summary>
        public List<String> SearchResults { get; set; }

        /// <summary>
        /// Constructor, from required input data.
        /// </summary>
        /// <param name="cell"></param>
        public OutputCell(InputCell cell)
        {
            this.Cell = cell;
            this.SearchResults = new List<String>();
        }

        /// <summary>
        /// Save data as Xml.
        /// </summary>
        /// <returns></returns>
        public XElement ToXElement(String name)
        {
            // Example: heights 3 and 200 at cell (4,7) with results "a b" become MinHeight
            // value="3", MaxHeight value="200", CellX value="4", CellY value="7", and
            // SearchResults text "a b". The results are joined by single spaces, so entries that
            // contain spaces cannot be told apart.
            XElement xelem = new XElement(name,
                new XElement(MINIMUM_HEIGHT, new XAttribute("value", this.QuantizedMinimumHeight)),
                new XElement(MAXIMUM_HEIGHT, new XAttribute("value", this.QuantizedMaximumHeight)),
                new XElement(CELL_X, new XAttribute("value", this.Cell.X)),
                new XElement(CELL_Y, new XAttribute("value", this.Cell.Y)),
                new XElement(SEARCH_RESULTS, String.Join(" ", this.SearchResults))
                );

            return (xelem);
        }
    } // OutputCell
} // LORVIVIO.Pipeline.CollisionProcessor.AmbientScanner
