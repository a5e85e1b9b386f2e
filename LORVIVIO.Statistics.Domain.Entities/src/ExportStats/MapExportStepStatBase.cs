using System;

namespace LORVIVIO.Statistics.Domain.Entities.ExportStats
{
    /// <summary>
    /// A timed step of a map export: when it started and ended and whether it succeeded.
    /// </summary>
    public abstract class MapExportStepStatBase : DomainEntityBase
    {
        #region Properties
        public virtual DateTime Start { get; set; }
        public virtual DateTime? End { get; set; }
        public virtual bool Success { get; set; }
        #endregion // Properties
    } // MapExportStepStatBase
} // LORVIVIO.Statistics.Domain.Entities.ExportStats namespace
