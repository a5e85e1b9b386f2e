using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Metadata.Data;

namespace LORVIVIO.Pipeline.CollisionProcessor.AmbientScanner.EventSearches
{
    /// <summary>
    /// Checks to see if the source cell is within the radius of a cell with a specified material (but not including itself).
    /// </summary>
    public class BoundMaterialExcludesSearch : IEventSearch
    {
        /// <summary>
        /// Key names must match the field names in the event search tunable structure. A missing
        /// key or a different tunable type makes the casts below throw.
        /// </summary>
        private static readonly string MATERIAL_LIST = "MaterialList";
        private static readonly string RADIUS = "Radius";

        /// <summary>
        /// Runs this search.
        /// </summary>
        /// <returns>True, if all neighboring cells within the specified radius do not have any of the materials, false otherwise.</returns>
        public bool RunSearch(StructureTunable eventSearch, InputCell inputCell, ref Grid grid)
        {
            ArrayTunable materialListTunable = (ArrayTunable)eventSearch[MATERIAL_LIST];
            float radius = ((FloatTunable)eventSearch[RADIUS]).Value;

            // Each name is lower-cased before it is looked up in the neighbour's MaterialList, so
            // the match only works if that list holds lower-case names.
            List<string> materialList = new List<string>();
            foreach (ITunable item in materialListTunable.Items)
            {
                StringTunable material = (StringTunable)item;
                materialList.Add(material.Value);
            }

            IEnumerable<InputCell> neighboringCells;
            // The returned set also holds the source cell itself. With radius 0 it holds only the
            // source cell.
            grid.GetCellsInRadius(radius, inputCell, out neighboringCells);

            bool includesMaterial = false;
            foreach (InputCell neighborCell in neighboringCells)
            {
                // Cells without valid bounds are skipped, so they can never make the search fail.
                if (!neighborCell.Equals(inputCell) && neighborCell.HasValidBounds())
                {
                    // A single matching material is enough to mark the region. An empty material
                    // list always counts 0, so the search then returns true.
                    int count = materialList.Count(mat => neighborCell.MaterialList.Contains(mat.ToLower()));
                    if (count > 0)
                    {
                        includesMaterial = true;
                    }
                }
            }

            // Result is true only when no valid neighbour has any of the listed materials.
            return !includesMaterial;
        }
    }
}
