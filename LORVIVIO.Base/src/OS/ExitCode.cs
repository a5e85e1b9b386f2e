using System;

namespace LORVIVIO.Base.OS
{
    /// <summary>
    /// Defines daemon exit code meanings.  Values are larger than those
    /// specified by the BSD function err which are -1 to 255.
    /// </summary>
    public static class ExitCode 
    {
        /// <summary>
        /// Success and Failure stay inside the 0 to 255 range a process exit code can carry.
        /// </summary>
        public const Int32 Success = 0x00000000;
        public const Int32 Failure = 0x00000001;

        /// <summary>
        /// Signifies that another program instance is running so this one
        /// should just exit.
        /// </summary>
        public const Int32 SingleInstanceRunning = 0x20000000;

        /// <summary>
        /// Signifies that the program encountered a fatal error and wants
        /// to be restarted.
        /// </summary>
        public const Int32 Restart = 0x40000000;
    } // ExitCode
} // LORVIVIO.Base.OS namespace
