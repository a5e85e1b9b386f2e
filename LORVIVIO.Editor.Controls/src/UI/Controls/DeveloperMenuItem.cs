namespace LORVIVIO.Editor.UI.Controls
{
    /// <summary>
    /// An item of the developer menu of a window: a text and the action run when it is chosen.
    /// </summary>
    public abstract class DeveloperMenuItem
    {
        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="DeveloperMenuItem"/> class.
        /// </summary>
        /// <param name="text">
        /// The text shown for the item.
        /// </param>
        protected DeveloperMenuItem(string text)
        {
            this.Text = text;
        }
        #endregion // Constructors

        #region Properties
        /// <summary>
        /// Gets the text shown for the item.
        /// </summary>
        public string Text { get; }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// When overridden in a derived class runs the action of the item.
        /// </summary>
        public abstract void Execute();

        /// <inheritdoc />
        public override string ToString()
        {
            return this.Text;
        }
        #endregion // Methods
    } // LORVIVIO.Editor.UI.Controls.DeveloperMenuItem {Class}
} // LORVIVIO.Editor.UI.Controls {Namespace}
