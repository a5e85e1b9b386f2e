using System;
using System.Threading;

namespace LORVIVIO.Tests
{
    /// <summary>
    /// Runs a test body on a thread of its own: Mono's net.tcp channel listener leaves a completed ambient
    /// transaction scope on the thread that opened a host, which the database drivers then trip over on that thread.
    /// </summary>
    internal static class OwnThread
    {
        public static void Run(Action action)
        {
            Exception failure = null;
            Thread thread = new Thread(() =>
            {
                try { action(); }
                catch (Exception ex) { failure = ex; }
            });
            thread.Start();
            thread.Join();
            if (failure != null)
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(failure).Throw();
        }
    }
}
