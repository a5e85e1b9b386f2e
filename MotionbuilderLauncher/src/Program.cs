using System;
using LORVIVIO.Editor.Controls;
using LORVIVIO.TechArt.Launcher.Motionbuilder;

namespace LORVIVIO.TechArt.Tool.MotionbuilderLauncher
{
    /// <summary>
    /// Entry point: runs the launcher UI host with the MotionBuilder launcher core.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            new Application(new MotionbuilderLauncherCore()).OnEntry(ApplicationMode.Multiple);
        }
    }
}
