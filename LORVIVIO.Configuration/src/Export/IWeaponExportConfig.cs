namespace LORVIVIO.Configuration.Export
{

    /// <summary>
    /// Weapon export configuration data (the /export/Weapon/Parameters of the export file).
    /// </summary>
    public interface IWeaponExportConfig : IExporterConfig
    {
    } // IWeaponExportConfig
} // LORVIVIO.Configuration.Export
