/*
 * Read-only major build entry identified by Id, holding its minor builds and its installed-product
 * requirements. It is hashable through IHashable128Bit.
 */
namespace LORVIVIO.TechArt.Launcher
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;
    using LORVIVIO.TechArt.Interfaces;

    public interface IConfigurationBuildMajor : IHashable128Bit
    {
        String Id { get; }

        IReadOnlyList<IConfigurationBuildMinor> BuildMinorList { get; }

        IReadOnlyList<IConfigurationInstalledProductRequirement> InstalledProductRequirementList { get; }
    }

} // End of namespace
