/*
 * Describes one installer run line: its install or uninstall mode, its command and its run flags.
 */
namespace LORVIVIO.Configuration
{
    /// <summary>
    /// 
    /// </summary>
    public interface IRunline
    {
        RunlineMode Mode { get; }
        string Command { get; }
        bool CanFail { get; }
        bool RunOnce { get; }
        bool Always { get; }
        uint Users { get; }
        int Version { get; }
    } // IRunline
} // LORVIVIO.Configuration
