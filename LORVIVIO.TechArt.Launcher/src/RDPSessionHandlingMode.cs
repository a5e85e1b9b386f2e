/*
 * Enumerates four RDP session handling modes: None, AskUser, DisconnectSession and
 * UseSoftwareDriver.
 */
using LORVIVIO.Base.Extensions;

namespace LORVIVIO.TechArt.Launcher
{
    public enum RDPSessionHandlingMode
    {
        None,
        AskUser,
        DisconnectSession,
        UseSoftwareDriver,

    }
} // LORVIVIO.TechArt.Launcher namespace
