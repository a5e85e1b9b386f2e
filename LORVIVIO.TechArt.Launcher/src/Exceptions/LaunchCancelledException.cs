using System;

namespace LORVIVIO.TechArt.Launcher.Exceptions
{
    /// <summary>
    /// The user chose to stop the launch.
    /// </summary>
    public class LaunchCancelledException : Exception
    {
        public LaunchCancelledException(String message)
            : base(message)
        {
        }

        public LaunchCancelledException(String message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
} // LORVIVIO.TechArt.Launcher.Exceptions namespace
