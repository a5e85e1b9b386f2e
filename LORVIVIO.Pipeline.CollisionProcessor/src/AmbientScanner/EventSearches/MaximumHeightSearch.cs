namespace LORVIVIO.Pipeline.CollisionProcessor.AmbientScanner.EventSearches
{
    using LORVIVIO.Metadata.Data;

    /// <summary>
    /// Checks to see if the source cell is within the radius of a cell with a height value higher than some specified value.
    /// </summary>
    public sealed class MaximumHeightSearch : IEventSearch
    {
        /// <summary>
        /// Key names must match the tunable structure fields. A different tunable type makes the
        /// casts throw.
        /// </summary>
        private static readonly string MAXIMUM_VALUE = "MaximumValue";
        private static readonly string RADIUS = "Radius";
        private static readonly string SEARCH_PRECISION = "SearchPrecision";

        /// <summary>
        /// Runs this search.
        /// </summary>
        /// <returns>True, if all neighboring cells within the specified radius have a maximum height less than some specified value, false otherwise.</returns>
        public bool RunSearch(StructureTunable eventSearch, InputCell inputCell, ref Grid grid)
        {
            float maximumValue = ((FloatTunable)eventSearch[MAXIMUM_VALUE]).Value;
            float radius = ((FloatTunable)eventSearch[RADIUS]).Value;
            // The enum value is cast without checks. A value outside the handled cases falls to
            // default and the search passes.
            SearchPrecision searchPrecision = (SearchPrecision)((EnumTunable)eventSearch[SEARCH_PRECISION]).Value;

            bool validRegion = true;

            System.Collections.Generic.IEnumerable<InputCell> neighboringCells;
            grid.GetCellsInRadius(radius, inputCell, out neighboringCells);

            switch (searchPrecision)
            {
                // Compares each neighbour's peak height. The first neighbour at or above the limit
                // ends the loop, because the result can no longer change.
                case SearchPrecision.PRECISION_ACCURATE:
                    foreach (InputCell neighborCell in neighboringCells)
                    {
                        if (neighborCell.HasValidBounds())
                        {
                            // Equality fails: a cell exactly at maximumValue makes the region
                            // invalid.
                            if (neighborCell.MaximumHeight >= maximumValue)
                            {
                                validRegion = false;
                                break;
                            }
                        }
                    }
                    break;
                case SearchPrecision.PRECISION_AVERAGE:
                    // Uses average height instead. Without a break the loop visits every cell, but
                    // the result is the same as stopping at the first failure.
                    foreach (InputCell neighborCell in neighboringCells)
                    {
                        if (neighborCell.HasValidBounds())
                        {
                            if (neighborCell.AverageHeight >= maximumValue)
                            {
                                validRegion = false;
                            }
                        }
                    }
                    break;
                // An unknown precision leaves validRegion true.
                default: break;
            }


            return validRegion;
        }
    }
}
