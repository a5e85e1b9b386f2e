namespace LORVIVIO.Configuration.Export
{

    /// <summary>
    /// Character export configuration data (the /export/Character/Parameters of the export file).
    /// </summary>
    public interface ICharacterExportConfig : IExporterConfig
    {
    } // ICharacterExportConfig
} // LORVIVIO.Configuration.Export
