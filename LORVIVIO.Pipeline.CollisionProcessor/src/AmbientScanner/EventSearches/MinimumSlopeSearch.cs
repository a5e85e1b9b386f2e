/*
 * Decides whether every cell near a source cell is steeper than a configured limit, reading the
 * limit, radius and precision mode from the tunable structure. It asks the grid for nearby cells,
 * skips those without valid bounds, and stops with false at the first cell whose slope is at or
 * below the limit. The precision mode picks whether each cell's minimum or average slope is
 * compared.
 */
namespace LORVIVIO.Pipeline.CollisionProcessor.AmbientScanner.EventSearches
{
    using LORVIVIO.Metadata.Data;

    /// <summary>
    /// Represents the minimum slope search.
    /// </summary>
    public class MinimumSlopeSearch : IEventSearch
    {
        private static readonly string MINIMUM_VALUE = "MinimumValue";
        private static readonly string RADIUS = "Radius";
        private static readonly string SEARCH_PRECISION = "SearchPrecision";

        /// <summary>
        /// Runs this search.
        /// </summary>
        /// <returns>True, if all neighboring cells within the specified radius have a minimum slope greater than some specified value, false otherwise.</returns>
        public bool RunSearch(StructureTunable eventSearch, InputCell inputCell, ref Grid grid)
        {
            float minimumValue = ((FloatTunable)eventSearch[MINIMUM_VALUE]).Value;
            float radius = ((FloatTunable)eventSearch[RADIUS]).Value;
            SearchPrecision searchPrecision = (SearchPrecision)((EnumTunable)eventSearch[SEARCH_PRECISION]).Value;

            bool validRegion = true;

            System.Collections.Generic.IEnumerable<InputCell> neighboringCells;
            // The grid returns a square block, clipped to its edges, that includes the source
            // cell. For example, radius 5 with CellDimension 2 gives ceil(2.5) = 3, so up to 7x7
            // cells; radius 0 returns only the source cell.
            grid.GetCellsInRadius(radius, inputCell, out neighboringCells);

            switch (searchPrecision)
            {
                case SearchPrecision.PRECISION_ACCURATE:
                    foreach (InputCell neighborCell in neighboringCells)
                    {
                        if (neighborCell.HasValidBounds())
                        {
                            // A slope exactly equal to the limit also makes the region invalid.
                            if (neighborCell.MinimumSlope <= minimumValue)
                            {
                                validRegion = false;
                                break;
                            }
                        }
                    }
                    break;
                case SearchPrecision.PRECISION_AVERAGE:
                    foreach (InputCell neighborCell in neighboringCells)
                    {
                        if (neighborCell.HasValidBounds())
                        {
                            if (neighborCell.AverageSlope <= minimumValue)
                            {
                                validRegion = false;
                                break;
                            }
                        }
                    }
                    break;
                // An unrecognised precision value checks no cells, so the result stays true.
                default: break;
            }


            return validRegion;
        }
    }
}
