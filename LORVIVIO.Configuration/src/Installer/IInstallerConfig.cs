/*
 * Installer configuration: the source filename, application installs and run lines.
 */
using System.Collections.Generic;

namespace LORVIVIO.Configuration.Installer
{
    public interface IInstallerConfig
    {
        string Filename { get; }
        IEnumerable<IApplicationInstall> Installs { get; }
        IEnumerable<IRunline> Runlines { get; }
    }
}
