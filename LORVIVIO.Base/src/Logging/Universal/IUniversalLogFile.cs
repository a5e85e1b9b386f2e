namespace LORVIVIO.Base.Logging.Universal
{
    /// <summary>
    /// Universal log target that writes to a universal log (.ulog) file.
    /// </summary>
    public interface IUniversalLogFile : IUniversalLogTarget, ILogFileTarget
    {
    } // IUniversalLogFile
} // LORVIVIO.Base.Logging.Universal namespace
