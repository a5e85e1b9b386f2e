namespace LORVIVIO.Base.Logging.Universal
{
    /// <summary>
    /// Target that receives the messages of universal logs.
    /// </summary>
    public interface IUniversalLogTarget : ILogTarget
    {
    } // IUniversalLogTarget
} // LORVIVIO.Base.Logging.Universal namespace
