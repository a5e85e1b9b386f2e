using LORVIVIO.Configuration.Portal;

namespace LORVIVIO.ToolsPortal.ViewModels
{
    /// <summary>
    /// Model of a project's portal page.
    /// </summary>
    public class BaseViewModel
    {
        #region Properties
        /// <summary>
        /// The project's portal configuration.
        /// </summary>
        public IPortalConfig PortalConfig { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// A model without a project.
        /// </summary>
        public BaseViewModel()
        {
        }

        /// <summary>
        /// A model for a project's portal.
        /// </summary>
        public BaseViewModel(IPortalConfig portalConfig)
        {
            this.PortalConfig = portalConfig;
        }
        #endregion // Constructor(s)
    }
} // LORVIVIO.ToolsPortal.ViewModels namespace
