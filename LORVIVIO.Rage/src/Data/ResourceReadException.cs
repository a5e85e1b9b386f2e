using System;

namespace LORVIVIO.Rage.Data
{
    /// <summary>
    /// A resource file could not be read (bad magic, wrong platform, short header).
    /// </summary>
    public class ResourceReadException : Exception
    {
        public ResourceReadException(String message)
            : base(message)
        {
        }
    }
}
