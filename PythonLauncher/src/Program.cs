using System;
using LORVIVIO.TechArt.Launcher.Python;

namespace LORVIVIO.TechArt.Tool.PythonLauncher
{
    /// <summary>
    /// Entry point: runs the console launcher host with the Python launcher core.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            return new Application(new PythonLauncherCore()).Run(args);
        }
    }
}
