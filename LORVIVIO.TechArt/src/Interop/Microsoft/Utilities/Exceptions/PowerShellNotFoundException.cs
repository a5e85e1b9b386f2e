using System;

namespace LORVIVIO.TechArt.Interop.Microsoft.Utilities.Exceptions
{
    /// <summary>
    /// Thrown when no PowerShell can be found on the machine.
    /// </summary>
    public class PowerShellNotFoundException : Exception
    {
        public PowerShellNotFoundException(String message, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }
}
