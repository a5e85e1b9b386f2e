namespace LORVIVIO.Base.Logging.Universal
{
    /// <summary>
    /// Log optimised for the reporting of tool output; created through
    /// <see cref="LogFactory.CreateUniversalLog(string, bool)"/>.
    /// </summary>
    public interface IUniversalLog : ILog
    {
    } // IUniversalLog
} // LORVIVIO.Base.Logging.Universal namespace
