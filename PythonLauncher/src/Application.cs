/*
 * Console application whose constructor hands the given launcher to the inherited console host,
 * adding nothing else.
 */
using LORVIVIO.TechArt.Launcher.Console;

namespace LORVIVIO.TechArt.Tool.PythonLauncher
{
    internal sealed class Application : LauncherHostConsoleApplication
    {
        public Application(LORVIVIO.TechArt.Launcher.ILauncher launcher)
            : base(launcher)
        {
        }
    }
}
