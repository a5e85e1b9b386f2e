namespace LORVIVIO.Configuration.Automation
{

    /// <summary>
    /// 
    /// </summary>
    public interface IAutomationDisplayEvent
    {
        /// <summary>
        /// The name of this event.
        /// </summary>
        string EventName { get; }

        /// <summary>
        /// The maximum number of these events that should be count.
        /// </summary>
        int Limit { get; }
    } // IAutomationDisplayEvent
} // LORVIVIO.Configuration
