using System;

namespace LORVIVIO.TechArt.Launcher.IPC
{
    /// <summary>
    /// A remote procedure call failed: it timed out, the other side answered with an error, or
    /// the result was of the wrong type.
    /// </summary>
    public class RpcException : Exception
    {
        public RpcException(String message)
            : base(message)
        {
        }

        public RpcException(String message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
} // LORVIVIO.TechArt.Launcher.IPC namespace
