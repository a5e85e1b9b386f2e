namespace LORVIVIO.Model.Common.Report
{
    /// <summary>
    /// A marker attribute with no data.
    /// </summary>
    public class ReportTypeAttribute : System.Attribute
    {
        #region Constructor(s)
        public ReportTypeAttribute()
            : base()
        {
        }
        #endregion // Constructor(s)
    } // ReportTypeAttribute Class
} // LORVIVIO.Model.Common.Report namespace
