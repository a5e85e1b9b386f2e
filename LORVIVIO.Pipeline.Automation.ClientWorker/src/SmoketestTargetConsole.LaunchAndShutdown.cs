using System;
using System.Threading;

namespace LORVIVIO.Pipeline.Automation.ClientWorker.Jobs
{
    abstract partial class SmoketestTargetConsole
    {
        #region Functions
        /// <summary>
        /// Launch the game on another thread: the thread is set before it starts, so the target
        /// reports that it is launching until deploy and launch are done.
        /// </summary>
        public virtual void Launch(SmoketestTargetConsoleParameters param)
        {
            m_Parameters = param;
            Thread thread = new Thread(LaunchTheThread);
            thread.IsBackground = true;
            m_LaunchThread = thread;
            thread.Start();
        }

        /// <summary>
        /// Stop the game on the target.
        /// </summary>
        public abstract void Shutdown(String param);
        #endregion // Functions
    }
}
