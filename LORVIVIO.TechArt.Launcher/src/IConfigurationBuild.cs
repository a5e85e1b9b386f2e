/*
 * Read-only paths for a build: root, working directory, executable and local app-data directory.
 * Like the other configuration parts, it is hashable through IHashable128Bit.
 */
namespace LORVIVIO.TechArt.Launcher
{
    using System;
    using System.Security.Cryptography;
    using System.Xml.Serialization;
    using LORVIVIO.Base.IO;
    using LORVIVIO.TechArt.Interfaces;

    public interface IConfigurationBuild : IHashable128Bit
    {
        String RootDirectoryPath { get; }

        String WorkingDirectoryPath { get; }

        String ExecutableFilePath { get; }

        String AppDataLocalDirectoryPath { get; }
    }

} // End of namespace
