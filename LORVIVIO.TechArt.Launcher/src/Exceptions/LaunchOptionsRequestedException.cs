using System;

namespace LORVIVIO.TechArt.Launcher.Exceptions
{
    /// <summary>
    /// The user asked for the launch options dialog before the launch went on.
    /// </summary>
    public class LaunchOptionsRequestedException : Exception
    {
        public LaunchOptionsRequestedException(String message)
            : base(message)
        {
        }

        public LaunchOptionsRequestedException(String message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
} // LORVIVIO.TechArt.Launcher.Exceptions namespace
