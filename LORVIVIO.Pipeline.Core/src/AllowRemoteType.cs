namespace LORVIVIO.Pipeline.Core
{

    /// <summary>
    /// Whether a process may be built on a remote XGE agent.
    /// </summary>
    public enum AllowRemoteType
    {
        /// <summary>Local build only.</summary>
        False,
        /// <summary>Remote build allowed.</summary>
        True,
        /// <summary>Remote build allowed.</summary>
        YES = True,
    }

} // LORVIVIO.Pipeline.Core namespace
