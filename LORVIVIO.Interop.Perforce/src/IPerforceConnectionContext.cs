using System;

namespace LORVIVIO.Interop.Perforce
{

    /// <summary>
    /// Generic P4 connection context interface.
    /// </summary>
    /// <remarks>
    /// This can be used to disable / enable robust exception behaviour on
    /// commands; although not portable to other p4 bindings
    /// it is useful for using more specific calls within using blocks.
    /// </remarks>
    public interface IPerforceConnectionContext : 
        IDisposable
    {
        /// <summary>
        /// Gives access to the underlying P4 object inside the scope of the context; disposing the
        /// context ends that scope.
        /// </summary>
        P4 P4 { get; }
    }

} // LORVIVIO.Interop.Perforce namespace
