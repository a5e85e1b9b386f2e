using System.Windows;
using System.Windows.Input;

namespace LORVIVIO.Editor.UI.Controls
{
    /// <summary>
    /// Encapsulates options when displaying a flyout.
    /// </summary>
    public class FlyoutShowOptions
    {
        #region Constructor
        /// <summary>
        /// Initialises a new instance of the <see cref="FlyoutShowOptions"/> class.
        /// </summary>
        public FlyoutShowOptions()
        {
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="FlyoutShowOptions"/> class.
        /// </summary>
        /// <param name="placement">
        /// The flyout placement to use.
        /// </param>
        internal FlyoutShowOptions(FlyoutPlacementMode placement)
        {
            // This constructor is internal, so outside callers start from default options and set
            // Placement themselves.
            this.Placement = placement;
        }
        #endregion //Constructor

        #region Properties
        /// <summary>
        /// Gets or sets the request data for the focus traversal operation.
        /// </summary>
        public TraversalRequest FocusRequest
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the way in which the flyout is positioned when it opens.
        /// </summary>
        public FlyoutPlacementMode Placement
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the initial position of the flyout.
        /// </summary>
        public Point? Position
        {
            // A null position means the flyout is not given a starting point through these
            // options.
            get;
            set;
        }
        #endregion //Properties
    }
}
