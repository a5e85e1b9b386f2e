namespace LORVIVIO.Model.Common
{
    /// <summary>
    /// Where a model's data is loaded from.
    /// </summary>
    public enum DataSource
    {
        /// <summary>Local export data.</summary>
        Local,
        /// <summary>The exported scene xml files.</summary>
        SceneXml,
        /// <summary>The statistics database.</summary>
        Database,
        /// <summary>Source control.</summary>
        SourceControl,
        /// <summary>A network share.</summary>
        Network,
    } // DataSource
} // LORVIVIO.Model.Common namespace
