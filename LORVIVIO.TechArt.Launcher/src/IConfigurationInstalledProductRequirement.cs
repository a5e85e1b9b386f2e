/*
 * Read-only requirement on an installed product: a Name plus the RegexName and RegexVersion
 * strings. It is hashable through IHashable128Bit.
 */
namespace LORVIVIO.TechArt.Launcher
{
    using System;
    using System.Security.Cryptography;
    using System.Xml.Serialization;
    using LORVIVIO.TechArt.Interfaces;

    public interface IConfigurationInstalledProductRequirement : IHashable128Bit
    {
        String Name { get; }

        String RegexName { get; }

        String RegexVersion { get; }
    }

} // End of namespace
