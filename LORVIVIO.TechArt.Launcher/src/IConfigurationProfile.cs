/*
 * Read-only launch profile holding its Id, the active major and minor build ids, an optional
 * executable name override, and whether it is selectable. It also lists dependencies to sync,
 * required P4 depots, product requirements and environment variables. Nested sub-profiles of the
 * same type let profiles form a tree.
 */
namespace LORVIVIO.TechArt.Launcher
{
    using System;
    using System.Collections.Generic;
    using System.Security.Cryptography;
    using System.Xml.Serialization;
    using LORVIVIO.Base.Logging;
    using LORVIVIO.TechArt.Interfaces;

    public interface IConfigurationProfile : IHashable128Bit
    {
        String Id { get; }

        String ActiveBuildMajorId { get; }

        String ActiveBuildMinorId { get; }

        String ExecutableFileNameOverride { get; }

        Boolean Selectable { get; }

        IReadOnlyList<String> DependencySyncList { get; }

        IReadOnlyList<IConfigurationInstalledProductRequirement> InstalledProductRequirementList { get; }

        IReadOnlyList<String> RequiredP4Depots { get; }

        IReadOnlyList<IConfigurationProfile> SubProfileList { get; }

        IReadOnlyDictionary<String,String> EnvironmentVariables { get; }
    }

} // End of namespace
