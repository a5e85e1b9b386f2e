using LORVIVIO.Statistics.Common;

namespace LORVIVIO.Statistics.Domain.Entities.ExportStats
{
    /// <summary>
    /// One sub task of a section's export.
    /// </summary>
    public class MapExportSectionExportSubStat : MapExportStepStatBase
    {
        #region Properties
        public virtual MapExportSectionExportStat SectionExportStat { get; set; }
        public virtual EnumReference<SectionExportSubTask> ExportSubTask { get; set; }
        #endregion // Properties
    } // MapExportSectionExportSubStat
} // LORVIVIO.Statistics.Domain.Entities.ExportStats namespace
