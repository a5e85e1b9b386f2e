namespace LORVIVIO.Configuration.Export
{

    /// <summary>
    /// 
    /// </summary>
    public interface IMapExportConfig : IExporterConfig
    {
        #region Properties
        
        /// <summary>
        /// 
        /// </summary>
        bool AutoSubmit { get; }
        
        /// <summary>
        /// 
        /// </summary>
        int ReportDrawableLimit { get; }
        
        /// <summary>
        /// 
        /// </summary>
        int ReportTXDLimit { get; }

        /// <summary>
        /// Optional ratio used for flagging drawables as being outside their parent bounds.
        /// </summary>
        int ReportBoundDrawableDistanceRatio { get; }
        #endregion // Properties
    } // IMapExportConfig
} // LORVIVIO.Configuration
