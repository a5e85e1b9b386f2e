/*
 * Read-only view of the launcher configuration: database credentials, the active profile id, build
 * paths, crash-report mail recipients, and the lists of major builds and profiles. It is hashable
 * through IHashable128Bit.
 */
namespace LORVIVIO.TechArt.Launcher
{
    using System;
    using System.Collections.Generic;
    using System.Security.Cryptography;
    using System.Xml.Serialization;
    using LORVIVIO.Base.IO;
    using LORVIVIO.TechArt.Interfaces;

    public interface IConfiguration : IHashable128Bit
    {
        String DbServerName { get; }

        String DbUserName { get; }

        String DbPassword { get; }

        String ActiveProfileId { get; }

        IConfigurationBuild Build { get; }

        IReadOnlyList<String> CrashReportMailRecipentList { get; }

        IReadOnlyList<IConfigurationBuildMajor> BuildMajorList { get; }

        IReadOnlyList<IConfigurationProfile> ProfileList { get; }
    }

} // End of namespace
