using System;

namespace LORVIVIO.TechArt.Launcher.Exceptions
{
    /// <summary>
    /// A step before the launch (environment, files, licence, settings) failed.
    /// </summary>
    public class PreLaunchException : Exception
    {
        public PreLaunchException(String message)
            : base(message)
        {
        }

        public PreLaunchException(String message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
} // LORVIVIO.TechArt.Launcher.Exceptions namespace
