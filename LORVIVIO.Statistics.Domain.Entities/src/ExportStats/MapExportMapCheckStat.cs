namespace LORVIVIO.Statistics.Domain.Entities.ExportStats
{
    /// <summary>
    /// The map check step of a map export.
    /// </summary>
    public class MapExportMapCheckStat : MapExportStepStatBase
    {
        #region Properties
        public virtual MapExportStat MapExportStat { get; set; }
        #endregion // Properties
    } // MapExportMapCheckStat
} // LORVIVIO.Statistics.Domain.Entities.ExportStats namespace
