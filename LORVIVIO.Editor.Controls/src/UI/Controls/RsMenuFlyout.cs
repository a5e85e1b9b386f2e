namespace LORVIVIO.Editor.UI.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Markup;
    using LORVIVIO.Editor.UI.Data;

    /// <summary>
    /// Represents the context menu that appears when a context menu requested event is raised.
    /// </summary>
    [ContentProperty("Items")]
    public class RsMenuFlyout : RsFlyoutBase
    {
        /// <summary>
        /// Identifies the <see cref="ItemContainerTemplate"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ItemContainerTemplateProperty;

        /// <summary>
        /// Identifies the <see cref="ItemContainerTemplateSelector"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ItemContainerTemplateSelectorProperty;

        /// <summary>
        /// Identifies the <see cref="MenuFlyoutPresenterStyle"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MenuFlyoutPresenterStyleProperty;

        /// <summary>
        /// Each typed wrapper is created once in the static constructor, and its untyped Property
        /// is then published through the matching public identifier field.
        /// </summary>
        private static readonly DependencyProperty<RsMenuFlyout, DataTemplate> _itemContainerTemplate;
        private static readonly DependencyProperty<RsMenuFlyout, ItemContainerTemplateSelector> _itemContainerTemplateSelector;
        private static readonly DependencyProperty<RsMenuFlyout, Style> _menuFlyoutPresenterStyle;
        /// <summary>
        /// Every RsMenuFlyout owns exactly one presenter, fixed at construction; Items,
        /// ItemsSource, the template, the selector and the style are all forwarded to it.
        /// </summary>
        private readonly RsMenuFlyoutPresenter _presenter;
        /// <summary>
        /// Kept as a plain field, not a dependency property, so the binding object itself is stored
        /// and then applied to the presenter.
        /// </summary>
        private BindingBase _itemsSource;

        /// <summary>
        /// Initializes static members of the <see cref="RsMenuFlyout"/> class.
        /// </summary>
        static RsMenuFlyout()
        {
            // Each wrapper must be initialised before its Property is read on the next line,
            // otherwise the public identifier field would be read from an unset wrapper.
            DependencyPropertyInitialiseExtensions.Initialise<RsMenuFlyout, DataTemplate>(
                ref _itemContainerTemplate, "ItemContainerTemplate", OnItemContainerTemplateChanged);
            ItemContainerTemplateProperty = _itemContainerTemplate.Property;

            DependencyPropertyInitialiseExtensions.Initialise<RsMenuFlyout, ItemContainerTemplateSelector>(
                ref _itemContainerTemplateSelector, "ItemContainerTemplateSelector", OnContainerTemplateSelectorChanged);
            ItemContainerTemplateSelectorProperty = _itemContainerTemplateSelector.Property;

            DependencyPropertyInitialiseExtensions.Initialise<RsMenuFlyout, Style>(
                ref _menuFlyoutPresenterStyle, "MenuFlyoutPresenterStyle", OnMenuFlyoutPresenterStyleChanged);
            MenuFlyoutPresenterStyleProperty = _menuFlyoutPresenterStyle.Property;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RsMenuFlyout"/> class.
        /// </summary>
        public RsMenuFlyout()
            : this(RsMenuFlyoutPresenter.CreateRootFlyoutPresenter(isRootMenu: true))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RsMenuFlyout"/> class.
        /// </summary>
        private RsMenuFlyout(RsMenuFlyoutPresenter presenter)
        {
            // Animations are switched off for every menu flyout, whether root or child.
            this.AreAnimationsEnabled = false;
            _presenter = presenter;

            // Only a flyout root that is not the root menu gets the menu bar item drop shadow;
            // child flyouts and the root menu keep the default.
            if (presenter.IsFlyoutRoot && !presenter.IsRootMenu)
            {
                this.DropShadowType = FlyoutDropShadowType.MenuBarItem;
            }
        }

        /// <summary>
        /// Gets or sets the attached <see cref="DataTemplate"/> to apply to the generated
        /// <see cref="RsMenuFlyoutItem"/> object.
        /// </summary>
        public DataTemplate ItemContainerTemplate
        {
            get { return _itemContainerTemplate.GetValue(this); }
            set { _itemContainerTemplate.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets an attached template selector to apply when generating containers.
        /// </summary>
        public ItemContainerTemplateSelector ItemContainerTemplateSelector
        {
            get { return _itemContainerTemplateSelector.GetValue(this); }
            set { _itemContainerTemplateSelector.SetValue(this, value); }
        }

        /// <summary>
        /// Gets the collection used to generate the content of this
        /// <see cref="RsMenuFlyout"/>.
        /// </summary>
        public ItemCollection Items
        {
            // Items and ItemsSource both target the presenter, so setting ItemsSource is expected
            // to take over item generation from any directly listed items.
            get { return _presenter.Items; }
        }

        /// <summary>
        /// Gets or sets an object source used to generate the content of this
        /// <see cref="RsMenuFlyout"/>.
        /// </summary>
        public BindingBase ItemsSource
        {
            get
            {
                return _itemsSource;
            }

            set
            {
                // A reference comparison, so assigning the same binding again does not reapply it,
                // while an equal but separate binding object does.
                if (_itemsSource != value)
                {
                    _itemsSource = value;
                    this.OnItemsSourceChanged(value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the style of a <see cref="RsMenuFlyoutPresenter"/>.
        /// </summary>
        /// <remarks>This is used to change the visual appearance of the
        /// <see cref="RsMenuFlyout"/> when it is visible.</remarks>
        public Style MenuFlyoutPresenterStyle
        {
            get { return _menuFlyoutPresenterStyle.GetValue(this); }
            set { _menuFlyoutPresenterStyle.SetValue(this, value); }
        }

        /// <summary>
        /// Created a new child flyout instance.
        /// </summary>
        internal static RsMenuFlyout CreateChildFlyout()
        {
            // Child flyouts get a presenter that is not a flyout root, so the constructor never
            // gives them the menu bar shadow.
            RsMenuFlyoutPresenter presenter = RsMenuFlyoutPresenter.CreateChildFlyoutPresenter();
            return new RsMenuFlyout(presenter);
        }

        /// <summary>
        /// Created a new root flyout instance.
        /// </summary>
        internal static RsMenuFlyout CreateRootFlyout(bool isRootMenu)
        {
            RsMenuFlyoutPresenter presenter = RsMenuFlyoutPresenter.CreateRootFlyoutPresenter(isRootMenu);
            return new RsMenuFlyout(presenter);
        }

        /// <summary>
        /// When overridden, gets a reference to the true flyout root visual.
        /// </summary>
        /// <returns>The presenter hosting the menu items.</returns>
        protected override UIElement GetPopupRootVisual()
        {
            // The popup hosts the presenter rather than the flyout itself, because the presenter
            // is the element that actually holds the items.
            return _presenter;
        }

        /// <summary>
        /// Called when the <see cref="ItemContainerTemplateSelector"/> is changed.
        /// </summary>
        private static void OnContainerTemplateSelectorChanged(
            DependencyObject source, ItemContainerTemplateSelector oldValue, ItemContainerTemplateSelector newValue)
        {
            ((RsMenuFlyout)source)._presenter.ItemContainerTemplateSelector = newValue;
        }

        /// <summary>
        /// Called when the <see cref="ItemContainerTemplate"/> is changed.
        /// </summary>
        private static void OnItemContainerTemplateChanged(
            DependencyObject source, DataTemplate oldValue, DataTemplate newValue)
        {
            ((RsMenuFlyout)source)._presenter.ItemContainerTemplate = newValue;
        }

        /// <summary>
        /// Called when the <see cref="MenuFlyoutPresenterStyle"/> is changed.
        /// </summary>
        private static void OnMenuFlyoutPresenterStyleChanged(
            DependencyObject source, Style oldValue, Style newValue)
        {
            ((RsMenuFlyout)source)._presenter.Style = newValue;
        }

        /// <summary>
        /// Called when the <see cref="ItemsSource"/> has been changed.
        /// </summary>
        private void OnItemsSourceChanged(BindingBase newValue)
        {
            // Null removes the binding from the presenter, leaving its ItemsSource at its local
            // default.
            if (newValue == null)
            {
                BindingOperations.ClearBinding(_presenter, ItemsControl.ItemsSourceProperty);
            }
            else
            {
                _presenter.SetBinding(ItemsControl.ItemsSourceProperty, newValue);
            }
        }
    } // LORVIVIO.Editor.UI.Controls.RsMenuFlyout {Class}
} // LORVIVIO.Editor.UI.Controls {Namespace}
