using LORVIVIO.Pipeline.Automation.Consumers.Clients;

namespace LORVIVIO.Pipeline.Automation.Consumers
{
    /// <summary>
    /// Worker consumer state.
    /// </summary>
    public enum WorkerConsumerState
    {
        /// <summary>
        /// The consumer's service answers requests.
        /// </summary>
        Responsive,
        /// <summary>
        /// The consumer's service does not respond.
        /// </summary>
        Unresponsive
    }
} // LORVIVIO.Pipeline.Automation.Consumers namespace
