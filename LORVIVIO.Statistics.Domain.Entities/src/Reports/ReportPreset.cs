using System.Collections.Generic;

namespace LORVIVIO.Statistics.Domain.Entities.Reports
{
    /// <summary>
    /// A named set of report parameter values that users can run a report with again.
    /// </summary>
    public class ReportPreset : DomainEntityBase
    {
        #region Properties
        /// <summary>
        /// Name of the preset.
        /// </summary>
        public virtual string Name { get; set; }

        /// <summary>
        /// The parameter values of the preset.
        /// </summary>
        public virtual IList<ReportPresetParameter> Parameters { get; set; }
        #endregion // Properties
    } // ReportPreset
} // LORVIVIO.Statistics.Domain.Entities.Reports namespace
