/*
 * Lists four launch outcomes: Success, Failure, Aborted and Restart.
 */
namespace LORVIVIO.TechArt.Launcher
{
    public enum LaunchResult
    {
        Success,
        Failure,
        Aborted,

        Restart
    }
} // LORVIVIO.TechArt.Launcher namespace
