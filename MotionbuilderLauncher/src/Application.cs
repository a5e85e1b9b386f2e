using LORVIVIO.TechArt.Launcher;
using LORVIVIO.TechArt.Launcher.UI;

namespace LORVIVIO.TechArt.Tool.MotionbuilderLauncher
{
    /// <summary>
    /// Launcher UI application instance.
    /// </summary>
    internal sealed class Application : LauncherHostBasicApplication
    {
        #region Constructor(s)
        /// <summary>
        /// Initializes a new instance of the <see cref="Application"/> class.
        /// </summary>
        /// <param name="launcher">
        /// The instance of the created launcher for this application.
        /// </param>
        public Application(ILauncher launcher)
            : base(launcher)
        {
        }
        #endregion // Constructor(s)
    } // LORVIVIO.TechArt.Tool.MotionbuilderLauncher.Application {Class}
} // LORVIVIO.TechArt.Tool.MotionbuilderLauncher {Namespace}
