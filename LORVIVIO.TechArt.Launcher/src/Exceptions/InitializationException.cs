using System;

namespace LORVIVIO.TechArt.Launcher.Exceptions
{
    /// <summary>
    /// The launcher could not initialise (required software, Perforce connection, depot mappings).
    /// </summary>
    public class InitializationException : Exception
    {
        public InitializationException(String message)
            : base(message)
        {
        }

        public InitializationException(String message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
} // LORVIVIO.TechArt.Launcher.Exceptions namespace
