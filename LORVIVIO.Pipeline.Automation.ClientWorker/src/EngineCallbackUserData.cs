using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.SourceControl.Perforce;

namespace LORVIVIO.Pipeline.Automation.ClientWorker.Jobs
{
    /// <summary>
    /// Container for blob of user data required in the engine callbacks.
    /// </summary>
    internal class EngineCallbackUserData
    {
        /// <summary>
        /// Universal log.
        /// </summary>
        public IUniversalLog Log { get; private set; }

        /// <summary>
        /// Connection of type P4 used by engine callbacks; its setter is private, so it only
        /// changes through the constructor.
        /// </summary>
        public P4 P4 { get; private set; }

        /// <summary>
        /// Arguments are stored without null checks, so callbacks must handle a null log or P4.
        /// </summary>
        public EngineCallbackUserData(IUniversalLog log, P4 p4)
        {
            Log = log;
            P4 = p4;
        }
    }

} // LORVIVIO.Pipeline.Automation.ClientWorker.Jobs namespace
