/*
 * Read-only minor build entry with an Id and a display name, hashable through IHashable128Bit.
 */
namespace LORVIVIO.TechArt.Launcher
{
    using System;
    using System.Security.Cryptography;
    using System.Xml.Serialization;
    using LORVIVIO.TechArt.Interfaces;

    public interface IConfigurationBuildMinor : IHashable128Bit
    {
        String Id { get; }

        String FriendlyName { get; }
    }

} // End of namespace
