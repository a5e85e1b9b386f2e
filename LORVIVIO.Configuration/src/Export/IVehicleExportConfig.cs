namespace LORVIVIO.Configuration.Export
{

    /// <summary>
    /// Vehicle export configuration data (the /export/Vehicle/Parameters of the export file).
    /// </summary>
    public interface IVehicleExportConfig : IExporterConfig
    {
    } // IVehicleExportConfig
} // LORVIVIO.Configuration.Export
