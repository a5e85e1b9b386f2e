using System.Threading;

namespace LORVIVIO.Base.Tasks
{
    /// <summary>
    /// Defines the live context that is passed down to all the individual 
    /// tasks during exeuction.
    /// </summary>
    public interface ITaskContext
    {
        /// <summary>
        /// Determines whether the context is cancelled. This should be checked in
        /// any long running tasks.
        /// </summary>
        CancellationToken Token { get; }

        /// <summary>
        /// The argument that is passed to the first task in the chain.
        /// </summary>
        object Argument { get; set; }

        /// <summary>
        /// The return value of the previous task in the chain.
        /// </summary>
        object ReturnValue { get; set; }
    }
}
