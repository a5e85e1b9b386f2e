using System.Windows.Input;

namespace LORVIVIO.Editor
{
    /// <summary>
    /// Represents the data used when an application command wants the ability to execute.
    /// </summary>
    public class CanExecuteCommandData : CommandData
    {
        #region Fields
        /// <summary>
        /// Private field for the <see cref="ContinueRouting"/> property.
        /// </summary>
        private bool _continueRouting;

        /// <summary>
        /// Private field for the <see cref="Handled"/> property.
        /// </summary>
        private bool _handled;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="CanExecuteCommandData"/> class.
        /// </summary>
        /// <param name="command">
        /// The command associated with the execution.
        /// </param>
        internal CanExecuteCommandData(ICommand command)
            : base(command)
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets a value indicating whether command routing should continue to other
        /// command targets after this one has run handlers.
        /// </summary>
        public bool ContinueRouting
        {
            get { return this._continueRouting; }
            // Both flags start as false and are plain values; nothing here acts on them.
            set { this._continueRouting = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to stop handling and subsequent handlers
        /// from running. This setting only applies for the current target.
        /// </summary>
        public bool Handled
        {
            get { return this._handled; }
            // Handled applies only to the current target, while ContinueRouting decides whether
            // further targets are tried.
            set { this._handled = value; }
        }
        #endregion
    } // LORVIVIO.Editor.CanExecuteCommandData {Class}
} // LORVIVIO.Editor {Namespace}
