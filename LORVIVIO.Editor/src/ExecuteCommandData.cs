using System.Windows;

namespace LORVIVIO.Editor
{
    /// <summary>
    /// Defines the data that gets passed to a command bindings execute handler as its only
    /// argument.
    /// </summary>
    public class ExecuteCommandData : CommandData
    {
        #region Fields
        /// <summary>
        /// Copied from the routed event args before the handler runs. A handler sets it to true to
        /// let the event carry on to the next binding in the routing graph.
        /// </summary>
        private bool _continueRouting;

        private bool _handled;
        #endregion

        #region Constructors
        /// <summary>
        /// Internal, so only the command bindings create this. They fill the inherited routing
        /// fields before calling the handler.
        /// </summary>
        internal ExecuteCommandData(System.Windows.Input.ICommand command)
            : base(command)
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets a value indicating whether or not the event should skip the element that it is
        /// being raised on in the routing graph. If set to true, the event is marked as Handled = false
        /// and RoutedEventArgs.ContinueRouting = true.
        /// </summary>
        public bool ContinueRouting
        {
            get { return _continueRouting; }
            set { _continueRouting = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether or not the event should be marked as Handled = true.
        /// </summary>
        public bool Handled
        {
            get { return _handled; }
            // The execute bindings set this to true just before calling the handler, so a handler
            // only needs to clear it to leave the event unhandled.
            set { _handled = value; }
        }
        #endregion
    }
}
