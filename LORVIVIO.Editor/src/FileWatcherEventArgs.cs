using System;

namespace LORVIVIO.Editor
{
    /// <summary>
    /// Provides data for <see cref="FileWatcherManager.ModifiedTimeChanged"/>.
    /// </summary>
    public class ModifiedTimeChangedEventArgs : EventArgs
    {
        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="ModifiedTimeChangedEventArgs"/> class.
        /// </summary>
        /// <param name="fullPath">The full path of the file that was written.</param>
        public ModifiedTimeChangedEventArgs(String fullPath)
        {
            this.FullPath = fullPath;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the full path of the file that was written.
        /// </summary>
        public String FullPath { get; }
        #endregion
    } // LORVIVIO.Editor.ModifiedTimeChangedEventArgs {Class}

    /// <summary>
    /// Provides data for <see cref="FileWatcherManager.ReadOnlyFlagChanged"/>.
    /// </summary>
    public class ReadOnlyChangedEventArgs : EventArgs
    {
        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="ReadOnlyChangedEventArgs"/> class.
        /// </summary>
        /// <param name="oldValue">The read-only flag before the change.</param>
        /// <param name="newValue">The read-only flag after the change.</param>
        /// <param name="fullPath">The full path of the file.</param>
        public ReadOnlyChangedEventArgs(bool oldValue, bool newValue, String fullPath)
        {
            this.OldValue = oldValue;
            this.NewValue = newValue;
            this.FullPath = fullPath;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the full path of the file.
        /// </summary>
        public String FullPath { get; }

        /// <summary>
        /// Gets the read-only flag after the change.
        /// </summary>
        public bool NewValue { get; }

        /// <summary>
        /// Gets the read-only flag before the change.
        /// </summary>
        public bool OldValue { get; }
        #endregion
    } // LORVIVIO.Editor.ReadOnlyChangedEventArgs {Class}
} // LORVIVIO.Editor {Namespace}
