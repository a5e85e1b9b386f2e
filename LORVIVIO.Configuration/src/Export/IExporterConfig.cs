/*
 * Base contract for exporter settings, extended by IMapExportConfig: a cache directory and named
 * parameter lookup.
 */
namespace LORVIVIO.Configuration.Export
{

    /// <summary>
    /// 
    /// </summary>
    public interface IExporterConfig
    {
        #region Properties
        string CacheDirectory { get; }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// The caller supplies the fallback value for the named parameter.
        /// </summary>
        object GetParameter(string name, object defaultValue);
        #endregion // Methods
    } // IExporterConfig
} // LORVIVIO.Configuration.Export
