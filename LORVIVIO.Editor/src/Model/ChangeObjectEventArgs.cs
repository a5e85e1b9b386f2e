using System;

namespace LORVIVIO.Editor.Model
{
    /// <summary>
    /// Provides information about the object change event.
    /// </summary>
    public class ChangeObjectEventArgs : EventArgs
    {
        /// <summary>
        /// The change that was made.
        /// </summary>
        private readonly IChange _change;

        /// <summary>
        /// Initializes a new instance of the <see cref="ChangeObjectEventArgs"/> class.
        /// </summary>
        /// <param name="change">
        /// The change made.
        /// </param>
        public ChangeObjectEventArgs(IChange change)
        {
            // Null is stored as given; consumers must handle a null Change.
            _change = change;
        }

        /// <summary>
        /// Gets the change made
        /// </summary>
        public IChange Change
        {
            get { return _change; }
        }
    }
}
