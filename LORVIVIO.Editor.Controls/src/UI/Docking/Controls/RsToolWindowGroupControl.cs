using System.Windows;
using LORVIVIO.Editor.UI.Data;
using LORVIVIO.Editor.UI.Docking.Controls.Primitives;

namespace LORVIVIO.Editor.UI.Docking.Controls
{
    /// <summary>
    /// Represents a view group control defined specifically for having <see cref="RsToolWindow"/>s as children.
    /// </summary>
    public class RsToolWindowGroupControl : Primitives.RsViewGroupControl
    {
        #region Fields

        /// <summary>
        /// Identifies the <see cref="IsActiveWithin"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsActiveWithinProperty;

        /// <summary>
        /// The private reference to the <see cref="IsActiveWithin"/> dependency property.
        /// </summary>
        private static readonly DependencyProperty<RsToolWindowGroupControl, bool> _isActiveWithin;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes static members of the <see cref="RsToolWindowGroupControl"/> class.
        /// </summary>
        static RsToolWindowGroupControl()
        {
            // The property is read-only, so only code holding the private key can change it.
            DependencyPropertyInitialiseExtensions.Initialise<RsToolWindowGroupControl, bool>(
                ref _isActiveWithin,
                nameof(IsActiveWithin),
                PropertyOptions.ReadOnly);
            IsActiveWithinProperty = _isActiveWithin.Property;

            // The control uses its own type as the default style key.
            DefaultStyleKeyProperty.OverrideDefaultValue<RsToolWindowGroupControl>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RsToolWindowGroupControl"/> class.
        /// </summary>
        internal RsToolWindowGroupControl()
        {
        }
        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets a value indicating whether keyboard focus is within this tool window group.
        /// </summary>
        public bool IsActiveWithin
        {
            get { return _isActiveWithin.GetValue(this); }
        }
        #endregion Properties

        #region Methods

        internal override Primitives.RsViewGroupControl CreateInstance(DockingViewFactory factory)
        {
            // Instances are created through the factory, so a dropped group is rebuilt as the same
            // kind of group.
            return factory.CreateToolWindowGroupControl();
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new RsToolWindowGroupItemControl();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            if (item is RsToolWindowGroupItemControl)
            {
                return true;
            }

            // Bookmarks are placed into the item list directly, without being wrapped in an item
            // container.
            if (item is RsViewGroupItemBookmark)
            {
                return true;
            }

            return false;
        }
        #endregion Methods
    }
}
