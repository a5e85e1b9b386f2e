namespace LORVIVIO.Configuration.Export
{

    /// <summary>
    /// Animation export configuration data (the /export/Animation/Parameters of the export file).
    /// </summary>
    public interface IAnimationExportConfig : IExporterConfig
    {
    } // IAnimationExportConfig
} // LORVIVIO.Configuration.Export
