using System;

namespace LORVIVIO.TechArt.Launcher.Exceptions
{
    /// <summary>
    /// The launched program failed to start or did not start correctly.
    /// </summary>
    public class LaunchException : Exception
    {
        public LaunchException(String message)
            : base(message)
        {
        }

        public LaunchException(String message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
} // LORVIVIO.TechArt.Launcher.Exceptions namespace
