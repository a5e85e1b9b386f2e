using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Metadata.Data;

namespace LORVIVIO.Pipeline.CollisionProcessor.AmbientScanner.EventSearches
{
    /// <summary>
    /// Checks to see if the source cell is within the radius of a cell that has all of the specified materials.
    /// </summary>
    public class BoundMaterialIncludesSearch : IEventSearch
    {
        /// <summary>
        /// Key names must match the tunable structure fields. A different tunable type makes the
        /// casts below throw.
        /// </summary>
        private static readonly string MATERIAL_LIST = "MaterialList";
        private static readonly string RADIUS = "Radius";

        /// <summary>
        /// Runs this search.
        /// </summary>
        /// <returns>True, if any neighboring cell within the specified radius has all of the materials, false otherwise.</returns>
        public bool RunSearch(StructureTunable eventSearch, InputCell inputCell, ref Grid grid)
        {
            ArrayTunable materialListTunable = (ArrayTunable)eventSearch[MATERIAL_LIST];
            float radius = ((FloatTunable)eventSearch[RADIUS]).Value;

            // Names are lower-cased at lookup, so a neighbour's MaterialList must hold lower-case
            // names to match.
            List<string> materialList = new List<string>();
            foreach (ITunable item in materialListTunable.Items)
            {
                StringTunable material = (StringTunable)item;
                materialList.Add(material.Value);
            }

            IEnumerable<InputCell> neighboringCells;
            // The set includes the source cell, so the source cell alone can satisfy the search.
            grid.GetCellsInRadius(radius, inputCell, out neighboringCells);

            bool includesMaterial = false;
            foreach (InputCell neighborCell in neighboringCells)
            {
                // Cells without valid bounds never count as a match.
                if (neighborCell.HasValidBounds())
                {
                    int count = materialList.Count(mat => neighborCell.MaterialList.Contains(mat.ToLower()));
                    // The neighbour must hold every listed material. With an empty list, any valid
                    // neighbour matches (0 == 0). With no valid neighbours the result is false.
                    if (count == materialList.Count)
                    {
                        includesMaterial = true;
                    }
                }
            }

            return includesMaterial;
        }
    }
}
