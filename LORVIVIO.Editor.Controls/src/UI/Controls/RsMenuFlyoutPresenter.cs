using System.Windows;
using System.Windows.Controls;
using LORVIVIO.Editor.UI.Data;

namespace LORVIVIO.Editor.UI.Controls
{
    /// <summary>
    /// The items control inside a <see cref="RsMenuFlyout"/> that holds its menu items; items
    /// that are not menu items themselves get a container from the item container template or
    /// its selector.
    /// </summary>
    public class RsMenuFlyoutPresenter : RsMenuBase
    {
        #region Constructors
        /// <summary>
        /// Initialises static members of the <see cref="RsMenuFlyoutPresenter"/> class.
        /// </summary>
        static RsMenuFlyoutPresenter()
        {
            DefaultStyleKeyProperty.OverrideDefaultValue<RsMenuFlyoutPresenter>();
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="RsMenuFlyoutPresenter"/> class.
        /// </summary>
        /// <param name="isFlyoutRoot">
        /// A value indicating whether the presenter is the top of a flyout chain.
        /// </param>
        /// <param name="isRootMenu">
        /// A value indicating whether the presenter shows a root menu.
        /// </param>
        private RsMenuFlyoutPresenter(bool isFlyoutRoot, bool isRootMenu)
        {
            this.IsFlyoutRoot = isFlyoutRoot;
            this.IsRootMenu = isRootMenu;
        }
        #endregion // Constructors

        #region Properties
        /// <summary>
        /// Gets a value indicating whether this presenter is the top of a flyout chain rather
        /// than a sub menu.
        /// </summary>
        public bool IsFlyoutRoot { get; }

        /// <summary>
        /// Gets a value indicating whether this presenter shows a root menu.
        /// </summary>
        public bool IsRootMenu { get; }

        /// <summary>
        /// Gets or sets the template that creates the container of an item.
        /// </summary>
        public DataTemplate ItemContainerTemplate { get; set; }

        /// <summary>
        /// Gets or sets the selector that chooses the template that creates the container of an
        /// item; it takes precedence over <see cref="ItemContainerTemplate"/>.
        /// </summary>
        public ItemContainerTemplateSelector ItemContainerTemplateSelector { get; set; }

        /// <summary>
        /// The item being prepared, read by <see cref="GetContainerForItemOverride"/>.
        /// </summary>
        private object PendingItem { get; set; }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Creates the presenter of a sub menu.
        /// </summary>
        /// <returns>The new presenter.</returns>
        internal static RsMenuFlyoutPresenter CreateChildFlyoutPresenter()
        {
            return new RsMenuFlyoutPresenter(false, false);
        }

        /// <summary>
        /// Creates the presenter at the top of a flyout chain.
        /// </summary>
        /// <param name="isRootMenu">A value indicating whether the presenter shows a root menu.</param>
        /// <returns>The new presenter.</returns>
        internal static RsMenuFlyoutPresenter CreateRootFlyoutPresenter(bool isRootMenu)
        {
            return new RsMenuFlyoutPresenter(true, isRootMenu);
        }

        /// <inheritdoc />
        protected override DependencyObject GetContainerForItemOverride()
        {
            DataTemplate template = this.ItemContainerTemplateSelector?.SelectTemplate(this.PendingItem, this)
                ?? this.ItemContainerTemplate;
            RsMenuFlyoutItem container = template?.LoadContent() as RsMenuFlyoutItem;
            return container ?? (DependencyObject)new RsMenuFlyoutCommandItem();
        }

        /// <inheritdoc />
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            this.PendingItem = item;
            return item is RsMenuFlyoutItem;
        }

        /// <inheritdoc />
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            (element as RsMenuFlyoutItem)?.Prepare(this);
        }
        #endregion // Methods
    } // LORVIVIO.Editor.UI.Controls.RsMenuFlyoutPresenter {Class}
} // LORVIVIO.Editor.UI.Controls {Namespace}
