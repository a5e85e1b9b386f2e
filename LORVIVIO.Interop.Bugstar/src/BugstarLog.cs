using LORVIVIO.Base.Logging;

namespace LORVIVIO.Interop.Bugstar
{
    /// <summary>
    /// Class that holds our static Logger object until our final object is constructed.
    /// </summary>
    internal static class BugstarLog
    {
        public static ILog Log { get; }


        static BugstarLog()
        {
            // Created once, the first time Log is touched, and shared by every class in this
            // library.
            Log = LogFactory.CreateUniversalLog("LORVIVIO.Interop.Bugstar",true);
        }
    }
}
