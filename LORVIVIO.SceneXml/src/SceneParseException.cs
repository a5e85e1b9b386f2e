using System;

namespace LORVIVIO.SceneXml
{
    /// <summary>
    /// Raised when a SceneXml file or one of its elements cannot be parsed.
    /// </summary>
    public class SceneParseException : Exception
    {
        public SceneParseException(String message)
            : base(message)
        {
        }

        public SceneParseException(String message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
} // LORVIVIO.SceneXml namespace
