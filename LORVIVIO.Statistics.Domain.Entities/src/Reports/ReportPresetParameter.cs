namespace LORVIVIO.Statistics.Domain.Entities.Reports
{
    /// <summary>
    /// One parameter value of a report preset.
    /// </summary>
    public class ReportPresetParameter : DomainEntityBase
    {
        #region Properties
        /// <summary>
        /// The preset this value belongs to.
        /// </summary>
        public virtual ReportPreset Preset { get; set; }

        /// <summary>
        /// Name of the report parameter.
        /// </summary>
        public virtual string Key { get; set; }

        /// <summary>
        /// Value of the report parameter, as the client sends it.
        /// </summary>
        public virtual string Value { get; set; }
        #endregion // Properties
    } // ReportPresetParameter
} // LORVIVIO.Statistics.Domain.Entities.Reports namespace
