using System.Collections.Generic;
using LORVIVIO.Statistics.Domain.Entities.GameAssets;

namespace LORVIVIO.Statistics.Domain.Entities.ExportStats
{
    /// <summary>
    /// The image build step of a map export, with the sections it built.
    /// </summary>
    public class MapExportImageBuildStat : MapExportStepStatBase
    {
        #region Constructor(s)
        public MapExportImageBuildStat()
        {
            this.MapSections = new List<MapSection>();
        }
        #endregion // Constructor(s)

        #region Properties
        public virtual MapExportStat MapExportStat { get; set; }
        public virtual IList<MapSection> MapSections { get; set; }
        #endregion // Properties
    } // MapExportImageBuildStat
} // LORVIVIO.Statistics.Domain.Entities.ExportStats namespace
