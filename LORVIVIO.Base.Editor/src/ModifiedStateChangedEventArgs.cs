using System;

namespace LORVIVIO.Base.Editor
{
    /// <summary>
    /// Event arguments for <see cref="IModel.ModifiedStateChanged"/>; carries the modified state
    /// the model has just taken.
    /// </summary>
    public class ModifiedStateChangedEventArgs : EventArgs
    {
        #region Properties
        /// <summary>
        /// The new value of <see cref="IModel.IsModified"/>.
        /// </summary>
        public bool IsModified { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Initialises a new instance of the <see cref="ModifiedStateChangedEventArgs"/> class.
        /// </summary>
        /// <param name="isModified">The new modified state of the model.</param>
        public ModifiedStateChangedEventArgs(bool isModified)
        {
            this.IsModified = isModified;
        }
        #endregion // Constructor(s)
    } // ModifiedStateChangedEventArgs
} // LORVIVIO.Base.Editor
