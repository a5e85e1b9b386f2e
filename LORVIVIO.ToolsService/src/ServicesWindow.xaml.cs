namespace LORVIVIO.ToolsService
{
    /// <summary>
    /// Lists the local services with their description and status; its data context is the
    /// <see cref="ServicesViewModel"/>.
    /// </summary>
    internal partial class ServicesWindow
    {
        #region Constructor
        /// <summary>
        /// Constructor.
        /// </summary>
        public ServicesWindow()
        {
            this.InitializeComponent();
        }
        #endregion // Constructor
    } // ServicesWindow
} // LORVIVIO.ToolsService
