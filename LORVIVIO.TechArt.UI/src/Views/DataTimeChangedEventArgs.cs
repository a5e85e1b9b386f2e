using System;

namespace LORVIVIO.TechArt.UI.Views
{
    /// <summary>
    /// Public class that contains information for a
    /// <see cref="Nullable{DateTime}"/> value changed event.
    /// </summary>
    public class DataTimeChangedEventArgs
    {
        #region Properties
        /// <summary>
        /// Gets the new selection for the control.
        /// </summary>
        public DateTime? Value { get; }
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="DataTimeChangedEventArgs"/> class.
        /// </summary>
        /// <param name="dateTime">
        /// The new <see cref="Nullable{DateTime}"/> value for the event.
        /// </param>
        public DataTimeChangedEventArgs(DateTime? dateTime)
        {
            // The value is held in a public property so that event subscribers can read it.
            Value = dateTime;
        }
        #endregion // Constructors
    } // LORVIVIO.TechArt.UI.Views.DataTimeChangedEventArgs
} // LORVIVIO.TechArt.UI.Views
