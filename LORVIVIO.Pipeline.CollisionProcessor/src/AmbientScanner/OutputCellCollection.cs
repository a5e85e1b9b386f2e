using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace LORVIVIO.Pipeline.CollisionProcessor.AmbientScanner
{
    /// <summary>
    /// OutputCellCollection class.  Encapsulates a collection of OutputCell.
    /// </summary>
    public class OutputCellCollection : IEnumerable<OutputCell>
    {
        #region Properties and Associated Member Data

        /// <summary>
        /// Holds one OutputCell per input cell, in input order.
        /// </summary>
        List<OutputCell> _Items = new List<OutputCell>();

        #endregion // Properties and Associated Member Data 

        /// <summary>
        /// Constructor, from required input data.
        /// </summary>
        /// <param name="inputCells"></param>
        public OutputCellCollection(IEnumerable<InputCell> inputCells)
        {
            // Only this constructor exists, so a collection is always built from input cells.
            this.CreateFromInputCells(inputCells);
        }

        /// <summary>
        /// Create new output cells based on corresponding input cells.
        /// </summary>
        /// <param name="inputCells"></param>
        public void CreateFromInputCells(IEnumerable<InputCell> inputCells)
        {
            OutputCell outputCell = null;
            foreach (InputCell inputCell in inputCells)
            {
                outputCell = new OutputCell(inputCell);
                this.Add(outputCell);
            }
        }

        /// <summary>
        /// Add an OutputCell to our collection.
        /// </summary>
        /// <param name="outputCell"></param>
        public void Add(OutputCell outputCell)
        {
            // Duplicates are not checked. Find returns the first match.
            _Items.Add(outputCell);
        }

        /// <summary>
        /// Find an output cell based on the input cell.
        /// </summary>
        /// <param name="inputCell"></param>
        /// <param name="outputCell"></param>
        public void Find(InputCell inputCell, ref OutputCell outputCell)
        {
            // Linear scan matching on InputCell.Id. The result is null when no cell matches.
            outputCell = _Items.FirstOrDefault(cell => 
                cell.Cell.Id.Equals(inputCell.Id));
        }

        /// <summary>
        /// Quantize a value to our (1-byte) compressed value.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <returns></returns>
        public byte Quantize(float value, float min, float max)
        {
            return (0);
        }

        /// <summary>
        /// Quantize heights for a collection of input cells.
        /// </summary>
        /// <param name="cells"></param>
        /// <param name="minZ"></param>
        /// <param name="maxZ"></param>
        public void QuantizeHeights(IEnumerable<InputCell> cells, float minZ, float maxZ)
        {
            OutputCell outputCell = null;
            foreach (InputCell cell in cells)
            {
                // Cells without collision are skipped, so their quantized heights stay at the byte
                // default of 0.
                if (cell.HasValidBounds())
                { 
                    outputCell = null;
                    // Reset to null before each lookup so a miss cannot reuse the previous cell.
                    this.Find(cell, ref outputCell);
                    if (null != outputCell)
                    {
                        outputCell.QuantizedMinimumHeight = this.Quantize(cell.MinimumHeight, minZ, maxZ);
                        outputCell.QuantizedMaximumHeight = this.Quantize(cell.MaximumHeight, minZ, maxZ);
                    }
                }
            }
        }

        #region IEnumerator<OutputCell> implementation 
        public IEnumerator<OutputCell> GetEnumerator()
        {
            return (_Items.GetEnumerator());
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return (this.GetEnumerator());
        }
        #endregion IEnumerator<OutputCell> implementation
    } // OutputCellCollection
} // LORVIVIO.Pipeline.CollisionProcessor.AmbientScanner
