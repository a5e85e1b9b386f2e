namespace LORVIVIO.Configuration.Export
{

    /// <summary>
    /// Cutscene export configuration data (the /export/Cutscene/Parameters of the export file).
    /// </summary>
    public interface ICutsceneExportConfig : IExporterConfig
    {
    } // ICutsceneExportConfig
} // LORVIVIO.Configuration.Export
