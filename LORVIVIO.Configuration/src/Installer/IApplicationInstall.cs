/*
 * Names an installable application and maps version strings to boolean flags.
 */
namespace LORVIVIO.Configuration.Installer
{
    using System.Collections.Generic;

    /// <summary>
    /// 
    /// </summary>
    public interface IApplicationInstall
    {
        string Name { get; }
        IDictionary<string, bool> Versions { get; }
    } // IApplicationInstall
} // LORVIVIO.Configuration
