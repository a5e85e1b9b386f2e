using LORVIVIO.Statistics.Domain.Entities.GameAssets;

namespace LORVIVIO.Statistics.Domain.Entities.ExportStats
{
    /// <summary>
    /// The export of one section within a map export.
    /// </summary>
    public class MapExportSectionExportStat : MapExportStepStatBase
    {
        #region Properties
        public virtual MapExportStat MapExportStat { get; set; }
        public virtual MapSection MapSection { get; set; }
        #endregion // Properties
    } // MapExportSectionExportStat
} // LORVIVIO.Statistics.Domain.Entities.ExportStats namespace
