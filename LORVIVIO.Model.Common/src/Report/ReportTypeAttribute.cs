namespace LORVIVIO.Model.Common.Report
{
    /// <summary>
    /// Marks a type as the result of a report.
    /// </summary>
    public class ReportTypeAttribute : System.Attribute
    {
        #region Constructor(s)
        public ReportTypeAttribute()
            : base()
        {
        }
        #endregion // Constructor(s)

        #region Properties
        /// <summary>
        /// Name of the report enum value that the type is the result of.
        /// </summary>
        public string Enum { get; set; }

        /// <summary>
        /// Namespace of the stats enum the report belongs to.
        /// </summary>
        public string StatsEnumNamespace { get; set; }
        #endregion // Properties
    } // ReportTypeAttribute Class
} // LORVIVIO.Model.Common.Report namespace
