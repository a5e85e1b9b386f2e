using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using LORVIVIO.Editor.UI.Controls;
using LORVIVIO.Editor.UI.Controls.Primitives;
using LORVIVIO.Editor.UI.Data;

namespace LORVIVIO.Editor.UI.Docking.Controls.Primitives {
    /// <summary>
    /// Represents the selectable item inside a <see cref="RsViewGroupControl"/>.
    /// </summary>
    [ContentProperty("Content")]
    public abstract class RsViewGroupItemControl : Control {
        /// <summary>
        /// Identifies the <see cref="Activated"/> routed event.
        /// </summary>
        public static readonly RoutedEvent ActivatedEvent;

        /// <summary>
        /// Identifies the <see cref="Content"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ContentProperty;

        /// <summary>
        /// Identifies the <see cref="ContentTemplate"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ContentTemplateProperty;

        /// <summary>
        /// Identifies the <see cref="ContentTemplateSelector"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ContentTemplateSelectorProperty;

        /// <summary>
        /// Identifies the <see cref="Deactivated"/> routed event.
        /// </summary>
        public static readonly RoutedEvent DeactivatedEvent;

        /// <summary>
        /// Identifies the <see cref="HideTab"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty HideTabProperty;

        /// <summary>
        /// Identifies the <see cref="Icon"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IconProperty;

        /// <summary>
        /// Identifies the <see cref="IconTemplate"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IconTemplateProperty;

        /// <summary>
        /// Identifies the <see cref="IsActive"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsActiveProperty;

        /// <summary>
        /// Identifies the <see cref="IsBeingDragged"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsBeingDraggedProperty;

        /// <summary>
        /// Identifies the <see cref="IsSelected"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty;

        /// <summary>
        /// Identifies the <see cref="Reordered"/> routed event.
        /// </summary>
        public static readonly RoutedEvent ReorderedEvent;

        /// <summary>
        /// Identifies the <see cref="TitleContent"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TitleContentProperty;

        /// <summary>
        /// Identifies the <see cref="TitleContentTemplate"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TitleContentTemplateProperty;

        /// <summary>
        /// Identifies the <see cref="TitleContentTemplateSelector"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TitleContentTemplateSelectorProperty;

        /// <summary>
        /// Identifies the <see cref="Title"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TitleProperty;

        /// <summary>
        /// Identifies the <see cref="TitleToolTip"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TitleToolTipProperty;

        /// <summary>
        /// Identifies the <see cref="Torn"/> routed event.
        /// </summary>
        public static readonly RoutedEvent TornEvent;

        /// <summary>
        /// Identifies the <see cref="View"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ViewProperty;

        /// <summary>
        /// Identifies the 'PART_BoundContainer' template part of this control.
        /// </summary>
        private const string BoundContainerPartName = "PART_BoundContainer";

        /// <summary>
        /// The object used to register the attached routed event for the
        /// <see cref="Activated"/> event.
        /// </summary>
        private static readonly RoutedEvent<RsViewGroupItemControl, ViewGroupItemActivatedEventArgs>
            _activatedEvent;

        /// <summary>
        /// The object used to register a dependency property for the <see cref="Content"/>
        /// property.
        /// </summary>
        private static readonly LORVIVIO.Editor.UI.Data.DependencyProperty<RsViewGroupItemControl, object>
            _content;

        /// <summary>
        /// The object used to register a dependency property for the
        /// <see cref="ContentTemplate"/> property.
        /// </summary>
        private static readonly LORVIVIO.Editor.UI.Data.DependencyProperty
            <RsViewGroupItemControl, DataTemplate> _contentTemplate;

        /// <summary>
        /// The object used to register a dependency property for the
        /// <see cref="ContentTemplateSelector"/> property.
        /// </summary>
        private static readonly LORVIVIO.Editor.UI.Data.DependencyProperty
            <RsViewGroupItemControl, DataTemplateSelector> _contentTemplateSelector;

        /// <summary>
        /// The object used to register the attached routed event for the
        /// <see cref="Deactivated"/> event.
        /// </summary>
        private static readonly RoutedEvent<RsViewGroupItemControl, ViewGroupItemDeactivatedEventArgs>
            _deactivatedEvent;

        /// <summary>
        /// The object used to register a dependency property for the <see cref="HideTab"/> property.
        /// </summary>
        private static readonly LORVIVIO.Editor.UI.Data.DependencyProperty<RsViewGroupItemControl, bool>
            _hideTab;

        /// <summary>
        /// The object used to register a dependency property for the <see cref="Icon"/>
        /// property.
        /// </summary>
        private static readonly LORVIVIO.Editor.UI.Data.DependencyProperty<RsViewGroupItemControl, RsIconElement>
            _icon;

        /// <summary>
        /// The object used to register a dependency property for the <see cref="IconTemplate"/>
        /// property.
        /// </summary>
        private static readonly LORVIVIO.Editor.UI.Data.DependencyProperty<RsViewGroupItemControl, IconTemplate>
            _iconTemplate;

        /// <summary>
        /// The object used to register a dependency property for the <see cref="IsActive"/>
        /// property.
        /// </summary>
        private static readonly LORVIVIO.Editor.UI.Data.DependencyProperty<RsViewGroupItemControl, bool>
            _isActive;

        /// <summary>
        /// The object used to register a dependency property for the
        /// <see cref="IsBeingDragged"/> property.
        /// </summary>
        private static readonly LORVIVIO.Editor.UI.Data.DependencyProperty<RsViewGroupItemControl, bool>
            _isBeingDragged;

        /// <summary>
        /// The object used to register a dependency property for the
        /// <see cref="UIElement.IsMouseOver"/> property.
        /// </summary>
        private static readonly LORVIVIO.Editor.UI.Data.DependencyProperty<RsViewGroupItemControl, bool>
            _isMouseOver;

        /// <summary>
        /// The object used to register a dependency property for the <see cref="IsSelected"/>
        /// property.
        /// </summary>
        private static readonly LORVIVIO.Editor.UI.Data.DependencyProperty<RsViewGroupItemControl, bool>
            _isSelected;

        /// <summary>
        /// The object used to register the attached routed event for the
        /// <see cref="Reordered"/> event.
        /// </summary>
        private static readonly RoutedEvent<RsViewGroupItemControl, ViewGroupItemReorderedEventArgs>
            _reorderedEvent;

        /// <summary>
        /// The object used to register a dependency property for the <see cref="Title"/>
        /// property.
        /// </summary>
        private static readonly LORVIVIO.Editor.UI.Data.DependencyProperty<RsViewGroupItemControl, string>
            _title;

        /// <summary>
        /// The object used to register a dependency property for the <see cref="TitleContent"/>
        /// property.
        /// </summary>
        private static readonly LORVIVIO.Editor.UI.Data.DependencyProperty<RsViewGroupItemControl, object>
            _titleContent;

        /// <summary>
        /// The object used to register a dependency property for the
        /// <see cref="TitleContentTemplate"/> property.
        /// </summary>
        private static readonly LORVIVIO.Editor.UI.Data.DependencyProperty
            <RsViewGroupItemControl, DataTemplate> _titleContentTemplate;

        /// <summary>
        /// The object used to register a dependency property for the
        /// <see cref="TitleContentTemplateSelector"/> property.
        /// </summary>
        private static readonly LORVIVIO.Editor.UI.Data.DependencyProperty
            <RsViewGroupItemControl, DataTemplateSelector> _titleContentTemplateSelector;

        /// <summary>
        /// The object used to register a dependency property for the
        /// <see cref="TitleToolTip"/> property.
        /// </summary>
        private static readonly LORVIVIO.Editor.UI.Data.DependencyProperty<RsViewGroupItemControl, string>
            _titleToolTip;

        /// <summary>
        /// The object used to register the attached routed event for the <see cref="Torn"/>
        /// event.
        /// </summary>
        private static readonly RoutedEvent<RsViewGroupItemControl, ViewGroupItemTornEventArgs>
            _tornEvent;

        /// <summary>
        /// The object used to register a dependency property for the <see cref="View"/>
        /// property.
        /// </summary>
        private static readonly LORVIVIO.Editor.UI.Data.DependencyProperty<RsViewGroupItemControl, RsDockingView>
            _view;

        /// <summary>
        /// The object used to indicated that the VeiwGroupItem is in a disconnected state but
        /// does not want to remove itself from its parent VeiwGroupControl.
        /// </summary>
        private static readonly object DisconnectedItem = new object();

        /// <summary>
        /// The controller that handles the drag operations for this element.
        /// </summary>
        private readonly DragController _dragController;

        /// <summary>
        /// The container element that has that provides the bounds of this element.
        /// </summary>
        private UIElement _boundsContainer;

        /// <summary>
        /// A value indicating whether the content of this control currently represents the
        /// logical child of another object.
        /// </summary>
        private bool _contentIsItem;

        /// <summary>
        /// A value indicating whether the content of this control currently is logically not
        /// part of this element's logical tree.
        /// </summary>
        private bool _contentIsNotLogical;

        /// <summary>
        /// A value indicating whether the mouse is inside the bounds of this element.
        /// </summary>
        private bool _mouseInsideBounds;

        /// <summary>
        /// A value indicating whether the title content of this control currently represents the
        /// logical child of another object.
        /// </summary>
        private bool _titleIsItem;

        /// <summary>
        /// A value indicating whether the title content of this control currently is logically not
        /// part of this element's logical tree.
        /// </summary>
        private bool _titleIsNotLogical;

        /// <summary>
        /// Initializes static members of the <see cref="RsViewGroupItemControl"/> class.
        /// </summary>
        static RsViewGroupItemControl() {
            DependencyPropertyInitialiseExtensions.Initialise(
                ref _content, "Content", new PropertyChangedDelegate<object>(OnContentChanged));
            ContentProperty = _content.Property;

            DependencyPropertyInitialiseExtensions.Initialise(
                ref _contentTemplate, "ContentTemplate",
                new PropertyChangedDelegate<DataTemplate>(OnContentTemplateChanged));
            ContentTemplateProperty = _contentTemplate.Property;

            DependencyPropertyInitialiseExtensions.Initialise(
                ref _contentTemplateSelector, "ContentTemplateSelector",
                new PropertyChangedDelegate<DataTemplateSelector>(OnContentTemplateSelectorChanged));
            ContentTemplateSelectorProperty = _contentTemplateSelector.Property;

            DependencyPropertyInitialiseExtensions.Initialise(
                ref _hideTab, "HideTab",
                new PropertyChangedDelegate<bool>(OnHideTabChanged));
            HideTabProperty = _hideTab.Property;

            DependencyPropertyOwnerExtensions.InitialiseAsOwner(
                ref _icon, RsIconElement.EmbeddedIconProperty,
                new PropertyChangedDelegate<RsIconElement>(OnIconChanged),
                new PropertyCoerceDelegate<RsIconElement>(CoerceIcon));
            IconProperty = _icon.Property;

            DependencyPropertyOwnerExtensions.InitialiseAsOwner(
                ref _iconTemplate, RsIconElement.EmbeddedIconTemplateProperty,
                new PropertyChangedDelegate(OnIconTemplateChanged));
            IconTemplateProperty = _iconTemplate.Property;

            // IsActive is read-only to the outside, and the internal setter uses SetCurrentValue
            // so that bindings are kept.
            DependencyPropertyInitialiseExtensions.Initialise(
                ref _isActive, "IsActive",
                new PropertyChangedDelegate<bool>(OnIsActiveChanged), PropertyOptions.ReadOnly);
            IsActiveProperty = _isActive.Property;

            DependencyPropertyInitialiseExtensions.Initialise(
                ref _isBeingDragged, "IsBeingDragged");
            IsBeingDraggedProperty = _isBeingDragged.Property;

            // This private mouse-over property has no public identifier; it exists only to route
            // changes to OnIsMouseOverChanged.
            DependencyPropertyInitialiseExtensions.Initialise(
                ref _isMouseOver, "_isMouseOver",
                new PropertyChangedDelegate(OnIsMouseOverChanged));

            // Sharing Selector.IsSelectedProperty lets a parent selector drive selection.
            // Selecting changes the tab's look, so the parent is measured again.
            DependencyPropertyOwnerExtensions.InitialiseAsOwner(
                ref _isSelected, Selector.IsSelectedProperty,
                new PropertyChangedDelegate<bool>(OnIsSelectedChanged),
                PropertyOptions.AffectsParentMeasure | PropertyOptions.BindsTwoWayByDefault);
            IsSelectedProperty = _isSelected.Property;

            DependencyPropertyInitialiseExtensions.Initialise(
                ref _title, "Title",
                new PropertyChangedDelegate<string>(OnTitleChanged));
            TitleProperty = _title.Property;

            DependencyPropertyInitialiseExtensions.Initialise(
                ref _titleContent, "TitleContent",
                new PropertyChangedDelegate<object>(OnTitleContentChanged));
            TitleContentProperty = _titleContent.Property;

            DependencyPropertyInitialiseExtensions.Initialise(
                ref _titleContentTemplate, "TitleContentTemplate",
                new PropertyChangedDelegate<DataTemplate>(OnTitleContentTemplateChanged));
            TitleContentTemplateProperty = _titleContentTemplate.Property;

            DependencyPropertyInitialiseExtensions.Initialise(
                ref _titleContentTemplateSelector, "TitleContentTemplateSelector",
                new PropertyChangedDelegate<DataTemplateSelector>(OnTitleContentTemplateSelectorChanged));
            TitleContentTemplateSelectorProperty = _titleContentTemplateSelector.Property;

            DependencyPropertyInitialiseExtensions.Initialise(
                ref _titleToolTip, "TitleToolTip",
                new PropertyChangedDelegate<string>(OnTitleToolTipChanged));
            TitleToolTipProperty = _titleToolTip.Property;

            DependencyPropertyInitialiseExtensions.Initialise(
                ref _view, "View",
                new PropertyChangedDelegate<RsDockingView>(OnViewChanged), PropertyOptions.ReadOnly);
            ViewProperty = _view.Property;

            RoutedEventExtensions.InitialiseBubbleEvent(ref _activatedEvent, "Activated");
            ActivatedEvent = _activatedEvent.Event;

            RoutedEventExtensions.InitialiseBubbleEvent(ref _deactivatedEvent, "Deactivated");
            DeactivatedEvent = _deactivatedEvent.Event;

            RoutedEventExtensions.InitialiseBubbleEvent(ref _reorderedEvent, "Reordered");
            ReorderedEvent = _reorderedEvent.Event;

            RoutedEventExtensions.InitialiseBubbleEvent(ref _tornEvent, "Torn");
            TornEvent = _tornEvent.Event;

            DependencyPropertyOverrideExtensions.OverrideMetadata<RsViewGroupItemControl, Visibility>(
                UIElement.VisibilityProperty,
                new PropertyChangedDelegate<Visibility>(OnVisibilityChanged));
            // Arrow-key navigation stays within the tab, and Tab-key navigation cycles locally
            // inside it.
            DependencyPropertyOverrideExtensions.OverrideMetadata<RsViewGroupItemControl, KeyboardNavigationMode>(
                KeyboardNavigation.DirectionalNavigationProperty,
                KeyboardNavigationMode.Contained);
            DependencyPropertyOverrideExtensions.OverrideMetadata<RsViewGroupItemControl, KeyboardNavigationMode>(
                KeyboardNavigation.TabNavigationProperty,
                KeyboardNavigationMode.Local);
            DependencyPropertyOverrideExtensions.OverrideMetadata<RsViewGroupItemControl>(
                UIElement.IsEnabledProperty,
                new PropertyChangedDelegate(OnIsEnabledChanged));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RsViewGroupItemControl"/> class.
        /// </summary>
        internal RsViewGroupItemControl() {
            _dragController = new DragController(this);
        }

        /// <summary>
        /// Occurs when the current item needs to be reordered.
        /// </summary>
        internal event UIEventHandler<RsViewGroupItemControl, ViewGroupItemReorderedEventArgs>
             Reordered {
            add { _reorderedEvent.Add(this, value); }
            remove { _reorderedEvent.Remove(this, value); }
        }

        /// <summary>
        /// Occurs when the current item is torn.
        /// </summary>
        internal event UIEventHandler<RsViewGroupItemControl, ViewGroupItemTornEventArgs> Torn {
            add { _tornEvent.Add(this, value); }
            remove { _tornEvent.Remove(this, value); }
        }

        /// <summary>
        /// Occurs when this item becomes active.
        /// </summary>
        public event UIEventHandler<RsViewGroupItemControl, ViewGroupItemActivatedEventArgs>
            Activated {
            add { _activatedEvent.Add(this, value); }
            remove { _activatedEvent.Remove(this, value); }
        }

        /// <summary>
        /// Occurs when this item stops being active.
        /// </summary>
        public event UIEventHandler<RsViewGroupItemControl, ViewGroupItemDeactivatedEventArgs>
            Deactivated {
            add { _deactivatedEvent.Add(this, value); }
            remove { _deactivatedEvent.Remove(this, value); }
        }

        /// <summary>
        /// Gets or sets the actual desired width of this item
        /// </summary>
        public double ActualDesiredWidth { get; set; }

        /// <summary>
        /// Gets or sets the content to display for this item.
        /// </summary>
        public object Content {
            get { return _content.GetValue(this); }
            set { _content.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets data template used to display the content of this item.
        /// </summary>
        public DataTemplate ContentTemplate {
            get { return _contentTemplate.GetValue(this); }
            set { _contentTemplate.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the template selector used to display the content of this item.
        /// </summary>
        public DataTemplateSelector ContentTemplateSelector {
            get { return _contentTemplateSelector.GetValue(this); }
            set { _contentTemplateSelector.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets a flag indicating whether the tab should be hidden from the user.
        /// </summary>
        public bool HideTab {
            get { return _hideTab.GetValue(this); }
            set { _hideTab.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the icon that is displayed when rendering this instance by default.
        /// </summary>
        public RsIconElement Icon {
            get { return _icon.GetValue(this); }
            set { _icon.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets template used to display the icon for this element.
        /// </summary>
        public IconTemplate IconTemplate {
            get { return _iconTemplate.GetValue(this); }
            set { _iconTemplate.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this control is currently active.
        /// </summary>
        public bool IsActive {
            get { return _isActive.GetValue(this); }
            internal set { _isActive.SetCurrentValue(this, value); }
        }

        /// <summary>
        /// Gets a value indicating whether this item is currently being dragged.
        /// </summary>
        public bool IsBeingDragged {
            get { return _isBeingDragged.GetValue(this); }
            private set { _isBeingDragged.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this item is selected.
        /// </summary>
        public bool IsSelected {
            get { return _isSelected.GetValue(this); }
            set { _isSelected.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the title text to use in the visual tree.
        /// </summary>
        public string Title {
            get { return _title.GetValue(this); }
            set { _title.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the title content to display for this item.
        /// </summary>
        public object TitleContent {
            get { return _titleContent.GetValue(this); }
            set { _titleContent.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets data template used to display the title content of this item.
        /// </summary>
        public DataTemplate TitleContentTemplate {
            get { return _titleContentTemplate.GetValue(this); }
            set { _titleContentTemplate.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the template selector used to display the title content of this item.
        /// </summary>
        public DataTemplateSelector TitleContentTemplateSelector {
            get { return _titleContentTemplateSelector.GetValue(this); }
            set { _titleContentTemplateSelector.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the title items tool tip text to use in the visual tree.
        /// </summary>
        public string TitleToolTip {
            get { return _titleToolTip.GetValue(this); }
            set { _titleToolTip.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the value for the view that is bound to this element.
        /// </summary>
        public RsDockingView View {
            get { return _view.GetValue(this); }
            set { _view.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the <see cref="RsViewGroupControl"/> that owns this item.
        /// </summary>
        internal RsViewGroupControl Owner { get; set; }

        /// <summary>
        /// Gets an enumerator over the logical children of this item.
        /// </summary>
        protected override IEnumerator LogicalChildren {
            get { return CreateLogicalEnumerator(); }
        }

        /// <summary>
        /// Gets a reference to a parent group control for this instance.
        /// </summary>
        private RsViewGroupControl GroupControlParent {
            get { return RsViewGroupControl.GroupFromItem(this); }
        }

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal
        /// processes (such as a rebuilding layout pass) call
        /// <see cref="FrameworkElement.ApplyTemplate" />. In simplest terms, this means the
        /// method is called just before a UI element displays in an application. For more
        /// information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate() {
            // Handlers are removed from the old template part before the template is applied
            // again; otherwise a replaced part would keep this control alive and keep raising
            // mouse-over changes.
            if (_boundsContainer != null) {
                _boundsContainer.MouseEnter -= OnBoundsContainerMouseEnter;
                _boundsContainer.MouseLeave -= OnBoundsContainerMouseLeave;
            }

            base.OnApplyTemplate();
            _boundsContainer = GetTemplateChild(BoundContainerPartName) as UIElement;
            if (_boundsContainer != null) {
                _boundsContainer.MouseEnter += OnBoundsContainerMouseEnter;
                _boundsContainer.MouseLeave += OnBoundsContainerMouseLeave;
            }
        }

        /// <summary>
        /// Adds a handler for the <see cref="Activated"/> attached event.
        /// </summary>
        /// <param name="target">
        /// The element to add the handler to.
        /// </param>
        /// <param name="handler">
        /// The handler to be added.
        /// </param>
        internal static void AddActivatedEventHandler(
            UIElement target, UIEventHandler<RsViewGroupItemControl, ViewGroupItemActivatedEventArgs> handler) {
            target.AddHandler(ActivatedEvent, handler);
        }

        /// <summary>
        /// Adds a handler for the <see cref="Reordered"/> attached event.
        /// </summary>
        /// <param name="target">
        /// The element to add the handler to.
        /// </param>
        /// <param name="handler">
        /// The handler to be added.
        /// </param>
        internal static void AddReorderedEventHandler(
            UIElement target, UIEventHandler<RsViewGroupItemControl, ViewGroupItemReorderedEventArgs> handler) {
            target.AddHandler(ReorderedEvent, handler);
        }

        /// <summary>
        /// Adds a handler for the <see cref="Torn"/> attached event.
        /// </summary>
        /// <param name="target">
        /// The element to add the handler to.
        /// </param>
        /// <param name="handler">
        /// The handler to be added.
        /// </param>
        internal static void AddTornEventHandler(
            UIElement target, UIEventHandler<RsViewGroupItemControl, ViewGroupItemTornEventArgs> handler) {
            target.AddHandler(TornEvent, handler);
        }

        /// <summary>
        /// Clears the item the associated with this
        /// <see cref="RsViewGroupItemControl"/>.
        /// </summary>
        /// <param name="item">
        /// The item that has been removed from the group control.
        /// </param>
        internal void Clear(object item) {
            // When the tab was its own item there is nothing to clear. Otherwise the marker value
            // is used in place of null, so the item's content is dropped without setting the
            // property back to a state that Prepare would treat as unset.
            if (item != this) {
                if (_contentIsItem) {
                    Content = DisconnectedItem;
                }

                if (_titleIsItem) {
                    TitleContent = DisconnectedItem;
                }
            }
        }

        /// <summary>
        /// Prepares the view group item to display the specified item in the
        /// <see cref="RsViewGroupControl"/> control.
        /// </summary>
        /// <param name="item">
        /// The item to be used as the content.
        /// </param>
        /// <param name="itemTemplate">
        /// The template provided by the
        /// <see cref="RsViewGroupControl"/> control.
        /// </param>
        /// <param name="templateSelector">
        /// The template selector provided by the
        /// <see cref="RsViewGroupControl"/> control.
        /// </param>
        internal void Prepare(object item, DataTemplate itemTemplate, DataTemplateSelector templateSelector) {
            if (item != this) {
                // Item content is owned logically by the items source, so it is kept out of this
                // tab's logical tree.
                _contentIsNotLogical = true;
                _titleIsNotLogical = true;

                // Content is only replaced when it was already the item or has never been set
                // locally, so content set explicitly on the tab is never overwritten by the item.
                if (_contentIsItem || _content.HasDefaultSource(this)) {
                    Content = item;
                    _contentIsItem = true;
                }

                // A Visual cannot be shown twice, so a visual item is used only as Content and
                // never also as TitleContent.
                if (!(item is Visual)) {
                    if (_titleIsItem || _titleContent.HasDefaultSource(this)) {
                        TitleContent = item;
                        _titleIsItem = true;
                    }
                }

                if (itemTemplate != null) {
                    SetValue(TitleContentTemplateProperty, itemTemplate);
                }

                if (templateSelector != null) {
                    SetValue(TitleContentTemplateSelectorProperty, templateSelector);
                }
            }
            else {
                // When the item is the tab itself, its Content stays part of its own logical tree;
                // the title flag is left as it was.
                _contentIsNotLogical = false;
            }
        }

        /// <summary>
        /// Determines whether certain parts of the dock psace should be bookmarked.
        /// </summary>
        /// <returns>
        /// True if bookmarking is desired; otherwise false.
        /// </returns>
        internal bool ShouldBookmark() {
            // Bookmarking needs a view that supports it, and the AllowsBookmarks docking setting
            // must also be on for this tab.
            return View != null && View.SupportsBookmarking && DockingProperties.GetAllowsBookmarks(this);
        }

        /// <summary>
        /// Determines whether the mouse is currently inside the bounds of this element.
        /// </summary>
        /// <returns>True if the element is over this element.</returns>
        protected bool IsMouseInsideBounds() {
            if (_mouseInsideBounds) {
                return true;
            }

            // While the button is held, the Enter and Leave events on the bounds part may not
            // fire, so the pointer is hit-tested directly. The test uses this control's actual
            // size with strict bounds, so a point exactly on an edge counts as outside.
            if (Mouse.LeftButton == MouseButtonState.Pressed) {
                // If the template has no bounds part, GetPosition with a null element measures
                // against the root of the window.
                Point position = Mouse.GetPosition(_boundsContainer);
                if (position.X > 0 && position.X < ActualWidth && position.Y > 0 && position.Y < ActualHeight) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// When overridden in a derived class, measures the size in layout required for child
        /// elements and determines a size for the <see cref="FrameworkElement" />-derived
        /// class.
        /// </summary>
        /// <param name="constraint">
        /// An upper limit <see cref="Size" /> that should not be exceeded.
        /// </param>
        /// <returns>
        /// The <see cref="Size" /> that represents the desired size of the element.
        /// </returns>
        protected override Size MeasureOverride(Size constraint) {
            if (VisualChildrenCount > 0) {
                UIElement child = (UIElement)GetVisualChild(0);
                if (child != null) {
                    child.Measure(constraint);
                    Size size = child.DesiredSize;
                    // The unconstrained desired width is recorded only when the width is infinite,
                    // so ActualDesiredWidth keeps the natural tab width even after a later measure
                    // with less room.
                    if (constraint.Width == Double.PositiveInfinity) {
                        ActualDesiredWidth = size.Width;
                    }
                    return size;
                }
            }

            return new Size(0, 0);
        }

        /// <summary>
        /// Invoked when an unhandled
        /// <see cref="E:System.Windows.Controls.Control.ContextMenuOpening" />
        /// routed event reaches this class in its route. Implement this method to add
        /// class handling for this event.
        /// </summary>
        /// <param name="e">
        /// The <see cref="T:System.Windows.Controls.ContextMenuEventArgs" /> that contains
        /// the event data.
        /// </param>
        protected override void OnContextMenuOpening(ContextMenuEventArgs e) {
            DockingEvents.RaiseItemContextMenuOpeningEvent(this);
            base.OnContextMenuOpening(e);
        }

        /// <summary>
        /// Called when the value of the <see cref="IsActive"/> property has changed.
        /// </summary>
        protected abstract void OnIsActiveChanged();

        /// <summary>
        /// Called when the value of the <see cref="UIElement.IsEnabled"/> property has changed.
        /// </summary>
        protected abstract void OnIsEnabledChanged();

        /// <summary>
        /// Called when the mouse over state of this element may have changed.
        /// </summary>
        protected abstract void OnIsMouseOverChanged();

        /// <summary>
        /// Called when the value of the <see cref="IsSelected"/> property has changed.
        /// </summary>
        protected abstract void OnIsSelectedChanged();

        /// <summary>
        /// Called before the <see cref="E:System.Windows.Input.Mouse.LostMouseCapture" />
        /// event occurs.
        /// </summary>
        /// <param name="e">
        /// The event data for the
        /// <see cref="E:System.Windows.Input.Mouse.LostMouseCapture" /> event.
        /// </param>
        protected override void OnLostMouseCapture(MouseEventArgs e) {
            base.OnLostMouseCapture(e);
            _dragController.FinishDragOperation();
        }

        /// <summary>
        /// Called when an unhandled
        /// <see cref="E:System.Windows.UIElement.MouseLeftButtonDown" /> event reaches an
        /// element in its event route that is derived from this class. Implement this
        /// method to add class handling for this event.
        /// </summary>
        /// <param name="e">
        /// The <see cref="T:System.Windows.Input.MouseButtonEventArgs" /> that contains
        /// the event data. The event data reports that the left mouse button was pressed.
        /// </param>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e) {
            DockingEvents.RaiseItemMouseLeftDownEvent(this);
            base.OnMouseLeftButtonDown(e);

            DependencyObject origin = e.OriginalSource as DependencyObject;
            if (origin != null) {
                // A drag is only started for presses on this tab or on one of its descendants, not
                // for presses routed from elsewhere.
                if (this == origin || TreeNavigation.HasVisualOrLogicalAncestor(origin, this)) {
                    _dragController.StartDragOperation(e);
                }
            }
        }

        /// <summary>
        /// Called when an unhandled <see cref="E:System.Windows.UIElement.MouseLeftButtonUp" />
        /// routed event reaches an element in its route that is derived from this class.
        /// Implement this method to add class handling for this event.
        /// </summary>
        /// <param name="e">
        /// The <see cref="MouseButtonEventArgs"/> that contains the event data. The event
        /// data reports that the mouse button was released.
        /// </param>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e) {
            base.OnMouseLeftButtonUp(e);
            _dragController.FinishDragOperation();

            // Releasing the button ends the forced hit test in IsMouseInsideBounds, so the
            // mouse-over state is worked out again.
            OnIsMouseOverChanged();
        }

        /// <summary>
        /// Called when an unhandled <see cref="E:System.Windows.Input.Mouse.MouseMove" />
        /// attached event reaches an element in its route that is derived from this class.
        /// Implement this method to add class handling for this event.
        /// </summary>
        /// <param name="e">
        /// The <see cref="MouseEventArgs"/> that contains the event data.
        /// </param>
        protected override void OnMouseMove(MouseEventArgs e) {
            base.OnMouseMove(e);
            // A move without the left button pressed means the release was missed, so the drag is
            // finished here.
            if (e.MouseDevice.LeftButton == MouseButtonState.Pressed) {
                _dragController.UpdateDragOperation(e);
            }
            else {
                _dragController.FinishDragOperation();
            }
        }

        /// <summary>
        /// Occurs just before the <see cref="E:System.Windows.UIElement.GotKeyboardFocus"/>
        /// event.
        /// </summary>
        /// <param name="e">
        /// Provides information about where the input device was located when a
        /// keyboard event occurred.
        /// </param>
        protected override void OnPreviewGotKeyboardFocus(KeyboardFocusChangedEventArgs e) {
            base.OnPreviewGotKeyboardFocus(e);
            // The preview focus event is raised only when this tab itself gets focus, not one of
            // its children.
            if (!e.Handled && e.NewFocus == this) {
                DockingEvents.RaiseItemPreviewGotFocusEvent(this);
            }
        }

        /// <summary>
        /// Handles the change of value for the <see cref="View"/> property.
        /// </summary>
        /// <param name="oldValue">
        /// The old value of the property.
        /// </param>
        /// <param name="newValue">
        /// The new value of the property.
        /// </param>
        protected virtual void OnViewChanged(RsDockingView oldValue, RsDockingView newValue) {
            // Bindings to the old view are removed before new ones are set, so the tab never shows
            // the title or icon of a view it no longer holds.
            if (oldValue != null) {
                BindingOperations.ClearBinding(this, IconTemplateProperty);
                BindingOperations.ClearBinding(this, TitleProperty);
                BindingOperations.ClearBinding(this, TitleToolTipProperty);
            }

            if (newValue != null) {
                Binding iconTemplate = new Binding("IconTemplate") {
                    Source = newValue,
                    Mode = BindingMode.OneWay
                };
                Binding toolTip = new Binding("ToolTip") {
                    Source = newValue,
                    Mode = BindingMode.OneWay
                };
                Binding title = new Binding("Title") {
                    Source = newValue,
                    Mode = BindingMode.OneWay
                };

                SetBinding(IconTemplateProperty, iconTemplate);
                SetBinding(TitleProperty, title);
                SetBinding(TitleToolTipProperty, toolTip);

                // The view receives the tab's current state once here; after that, the IsActive,
                // IsSelected and HideTab change handlers keep it in step.
                newValue.SetCurrentValue(RsDockingView.IsActiveProperty, IsActive);
                newValue.SetCurrentValue(RsDockingView.IsSelectedProperty, IsSelected);
                newValue.SetCurrentValue(RsDockingView.HideTabProperty, HideTab);
            }
        }

        /// <summary>
        /// Handles the change of value for the <see cref="UIElement.VisibilityProperty"/>
        /// property.
        /// </summary>
        /// <param name="newValue">
        /// The new value of the property.
        /// </param>
        protected virtual void OnVisibilityChanged(Visibility newValue) {
        }

        /// <summary>
        /// Gets the value to coerce the <see cref="Icon"/> property too with the
        /// specified base value.
        /// </summary>
        /// <param name="source">
        /// The dependency property that the coercion will occur for.
        /// </param>
        /// <param name="baseValue">
        /// The value that should be coerced.
        /// </param>
        /// <returns>
        /// The coerced value for the specified parameters.
        /// </returns>
        private static RsIconElement CoerceIcon(DependencyObject source, RsIconElement baseValue) {
            return RsIconElement.CoerceEmbeddedIcon((RsViewGroupItemControl)source, baseValue);
        }

        /// <summary>
        /// Called when the value of the <see cref="RsViewGroupItemControl.Content"/>
        /// property has changed.
        /// </summary>
        /// <param name="source">
        /// The dependency object the value of the property has changed for.
        /// </param>
        /// <param name="oldValue">
        /// The old value for the property.
        /// </param>
        /// <param name="newValue">
        /// The new value for the property.
        /// </param>
        private static void OnContentChanged(DependencyObject source, object oldValue, object newValue) {
            ((RsViewGroupItemControl)source).OnContentChanged(oldValue, newValue);
        }

        /// <summary>
        /// Called when the value of the
        /// <see cref="RsViewGroupItemControl.ContentTemplate"/> property has changed.
        /// </summary>
        /// <param name="source">
        /// The dependency object the value of the property has changed for.
        /// </param>
        /// <param name="oldValue">
        /// The old value for the property.
        /// </param>
        /// <param name="newValue">
        /// The new value for the property.
        /// </param>
        private static void OnContentTemplateChanged(DependencyObject source, DataTemplate oldValue, DataTemplate newValue) {
            ((RsViewGroupItemControl)source).OnContentTemplateChanged(newValue);
        }

        /// <summary>
        /// Called when the value of the
        /// <see cref="RsViewGroupItemControl.ContentTemplateSelector"/> property has changed.
        /// </summary>
        /// <param name="source">
        /// The dependency object the value of the property has changed for.
        /// </param>
        /// <param name="oldValue">
        /// The old value for the property.
        /// </param>
        /// <param name="newValue">
        /// The new value for the property.
        /// </param>
        private static void OnContentTemplateSelectorChanged(
            DependencyObject source, DataTemplateSelector oldValue, DataTemplateSelector newValue) {
            ((RsViewGroupItemControl)source).OnContentTemplateSelectorChanged(newValue);
        }

        /// <summary>
        /// Called when the value of the <see cref="RsViewGroupItemControl.HideTab"/> property
        /// has changed.
        /// </summary>
        /// <param name="source">
        /// The dependency object the value of the property has changed for.
        /// </param>
        /// <param name="oldValue">
        /// The old value for the property.
        /// </param>
        /// <param name="newValue">
        /// The new value for the property.
        /// </param>
        private static void OnHideTabChanged(DependencyObject source, bool oldValue, bool newValue) {
            RsViewGroupItemControl element = (RsViewGroupItemControl)source;
            // The view is updated before the layout event, so layout handlers already see the new
            // HideTab value on the view.
            element.View?.SetCurrentValue(RsDockingView.HideTabProperty, newValue);
            DockingEvents.RaiseLayoutHideTabChangedEvent(element);
            element.OnHideTabChanged();
        }

        /// <summary>
        /// Called when the value of the <see cref="RsViewGroupItemControl.Icon"/> property
        /// has changed.
        /// </summary>
        /// <param name="source">
        /// The dependency object the value of the property has changed for.
        /// </param>
        /// <param name="oldValue">
        /// The old value for the property.
        /// </param>
        /// <param name="newValue">
        /// The new value for the property.
        /// </param>
        private static void OnIconChanged(DependencyObject source, RsIconElement oldValue, RsIconElement newValue) {
            // The icon logic is handed to the shared embedded-icon helpers, so this tab behaves
            // like other icon hosts.
            RsIconElement.OnEmbeddedIconChanged((RsViewGroupItemControl)source, newValue);
        }

        /// <summary>
        /// Called when the value of the
        /// <see cref="RsViewGroupItemControl.IconTemplate"/> property has changed.
        /// </summary>
        /// <param name="source">
        /// The dependency object the value of the property has changed for.
        /// </param>
        private static void OnIconTemplateChanged(DependencyObject source) {
            ((RsViewGroupItemControl)source).CoerceValue(IconProperty);
        }

        /// <summary>
        /// Called when the value of the <see cref="RsViewGroupItemControl.IsActive"/>
        /// property has changed.
        /// </summary>
        /// <param name="source">
        /// The dependency object the value of the property has changed for.
        /// </param>
        /// <param name="oldValue">
        /// The old value for the property.
        /// </param>
        /// <param name="newValue">
        /// The new value for the property.
        /// </param>
        private static void OnIsActiveChanged(DependencyObject source, bool oldValue, bool newValue) {
            RsViewGroupItemControl element = (RsViewGroupItemControl)source;
            if (element.View != null) {
                element.View.SetCurrentValue(RsDockingView.IsActiveProperty, newValue);
            }

            // The Activated and Deactivated events are raised after the view is updated, so
            // handlers already see the view's new state.
            if (newValue) {
                _activatedEvent.Raise(element, new ViewGroupItemActivatedEventArgs(element));
            }
            else {
                _deactivatedEvent.Raise(element, new ViewGroupItemDeactivatedEventArgs(element));
            }

            element.OnIsActiveChanged();
        }

        /// <summary>
        /// Called when the value of the <see cref="UIElement.IsEnabled"/> property has
        /// changed.
        /// </summary>
        /// <param name="source">
        /// The dependency object the value of the property has changed for.
        /// </param>
        private static void OnIsEnabledChanged(DependencyObject source) {
            ((RsViewGroupItemControl)source).OnIsEnabledChanged();
        }

        /// <summary>
        /// Called when the value of the internal mouse over property has changed.
        /// </summary>
        /// <param name="source">
        /// The dependency object the value of the property has changed for.
        /// </param>
        private static void OnIsMouseOverChanged(DependencyObject source) {
            ((RsViewGroupItemControl)source).OnIsMouseOverChanged();
        }

        /// <summary>
        /// Called when the value of the <see cref="RsViewGroupItemControl.IsSelected"/>
        /// property has changed.
        /// </summary>
        /// <param name="source">
        /// The dependency object the value of the property has changed for.
        /// </param>
        /// <param name="oldValue">
        /// The old value for the property.
        /// </param>
        /// <param name="newValue">
        /// The new value for the property.
        /// </param>
        private static void OnIsSelectedChanged(DependencyObject source, bool oldValue, bool newValue) {
            RsViewGroupItemControl element = (RsViewGroupItemControl)source;
            if (newValue) {
                // The standard Selector events are raised so that selector-style parents and
                // handlers get the usual selection notifications.
                element.RaiseEvent(new RoutedEventArgs(Selector.SelectedEvent, element));
            }
            else {
                element.RaiseEvent(new RoutedEventArgs(Selector.UnselectedEvent, element));
            }

            element.View?.SetCurrentValue(RsDockingView.IsSelectedProperty, newValue);
            element.OnIsSelectedChanged();
        }

        /// <summary>
        /// Called when the value of the <see cref="RsViewGroupItemControl.Title"/> property
        /// has changed.
        /// </summary>
        /// <param name="source">
        /// The dependency object the value of the property has changed for.
        /// </param>
        /// <param name="oldValue">
        /// The old value for the property.
        /// </param>
        /// <param name="newValue">
        /// The new value for the property.
        /// </param>
        private static void OnTitleChanged(DependencyObject source, string oldValue, string newValue) {
            ((RsViewGroupItemControl)source).OnTitleChanged(newValue);
        }

        /// <summary>
        /// Called when the value of the
        /// <see cref="RsViewGroupItemControl.TitleContent"/> property has changed.
        /// </summary>
        /// <param name="source">
        /// The dependency object the value of the property has changed for.
        /// </param>
        /// <param name="oldValue">
        /// The old value for the property.
        /// </param>
        /// <param name="newValue">
        /// The new value for the property.
        /// </param>
        private static void OnTitleContentChanged(DependencyObject source, object oldValue, object newValue) {
            ((RsViewGroupItemControl)source).OnTitleContentChanged(oldValue, newValue);
        }

        /// <summary>
        /// Called when the value of the
        /// <see cref="RsViewGroupItemControl.TitleContentTemplate"/> property has changed.
        /// </summary>
        /// <param name="source">
        /// The dependency object the value of the property has changed for.
        /// </param>
        /// <param name="oldValue">
        /// The old value for the property.
        /// </param>
        /// <param name="newValue">
        /// The new value for the property.
        /// </param>
        private static void OnTitleContentTemplateChanged(
            DependencyObject source, DataTemplate oldValue, DataTemplate newValue) {
            ((RsViewGroupItemControl)source).OnTitleContentTemplateChanged(newValue);
        }

        /// <summary>
        /// Called when the value of the
        /// <see cref="RsViewGroupItemControl.TitleContentTemplateSelector"/> property has
        /// changed.
        /// </summary>
        /// <param name="source">
        /// The dependency object the value of the property has changed for.
        /// </param>
        /// <param name="oldValue">
        /// The old value for the property.
        /// </param>
        /// <param name="newValue">
        /// The new value for the property.
        /// </param>
        private static void OnTitleContentTemplateSelectorChanged(
            DependencyObject source, DataTemplateSelector oldValue, DataTemplateSelector newValue) {
            ((RsViewGroupItemControl)source).OnTitleContentTemplateSelectorChanged(newValue);
        }

        /// <summary>
        /// Called when the value of the
        /// <see cref="RsViewGroupItemControl.TitleToolTip"/> property has changed.
        /// </summary>
        /// <param name="source">
        /// The dependency object the value of the property has changed for.
        /// </param>
        /// <param name="oldValue">
        /// The old value for the property.
        /// </param>
        /// <param name="newValue">
        /// The new value for the property.
        /// </param>
        private static void OnTitleToolTipChanged(DependencyObject source, string oldValue, string newValue) {
            ((RsViewGroupItemControl)source).OnTitleToolTipChanged(newValue);
        }

        /// <summary>
        /// Called when the value of the <see cref="RsViewGroupItemControl.View"/> property
        /// has changed.
        /// </summary>
        /// <param name="source">
        /// The dependency object the value of the property has changed for.
        /// </param>
        /// <param name="oldValue">
        /// The old value for the property.
        /// </param>
        /// <param name="newValue">
        /// The new value for the property.
        /// </param>
        private static void OnViewChanged(DependencyObject source, RsDockingView oldValue, RsDockingView newValue) {
            ((RsViewGroupItemControl)source).OnViewChanged(oldValue, newValue);
        }

        /// <summary>
        /// Called when the value of the <see cref="UIElement.VisibilityProperty"/> property
        /// has changed.
        /// </summary>
        /// <param name="source">
        /// The dependency object the value of the property has changed for.
        /// </param>
        /// <param name="oldValue">
        /// The old value for the property.
        /// </param>
        /// <param name="newValue">
        /// The new value for the property.
        /// </param>
        private static void OnVisibilityChanged(
            DependencyObject source, Visibility oldValue, Visibility newValue) {
            // The layout is only told about changes to or from Collapsed; a switch between Visible
            // and Hidden keeps the layout space and raises nothing.
            if (newValue == Visibility.Collapsed || oldValue == Visibility.Collapsed) {
                DockingEvents.RaiseLayoutVisibilityChangedEvent((UIElement)source);
            }

            ((RsViewGroupItemControl)source).OnVisibilityChanged(newValue);
        }

        /// <summary>
        /// Creates the logical child enumerator for the
        /// <see cref="M:LogicalChildren"/> property.
        /// </summary>
        /// <returns>
        /// The enumerator of children created for this element.
        /// </returns>
        private IEnumerator CreateLogicalEnumerator() {
            // Getter delegates are stored instead of values, so the enumerator reads the current
            // TitleContent and Content when it is walked.
            List<Func<object>> children = new List<Func<object>>();

            if (HasLogicalTitle()) {
                children.Add(() => TitleContent);
            }

            if (HasLogicalContent()) {
                children.Add(() => Content);
            }

            return DynamicLogicalChildrenEnumerator.Create(children);
        }

        /// <summary>
        /// Determines whether the <see cref="Content"/> property should be logically part of this
        /// element's logical tree.
        /// </summary>
        /// <returns>True if the content should be logical; otherwise false.</returns>
        private bool HasLogicalContent() {
            if (Content != null && !_contentIsNotLogical) {
                // Inside a template, content that is already parented to another element is left
                // in that element's logical tree and is not listed here.
                if (this.TemplatedParent != null) {
                    DependencyObject dependencyObject = Content as DependencyObject;
                    if (dependencyObject != null) {
                        DependencyObject parent = LogicalTreeHelper.GetParent(dependencyObject);
                        if (parent != null && parent != this) {
                            return false;
                        }
                    }
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Determines whether the <see cref="TitleContent"/> property should be logically part of
        /// this element's logical tree.
        /// </summary>
        /// <returns>True if the content should be logical; otherwise false.</returns>
        private bool HasLogicalTitle() {
            return TitleContent != null && !_titleIsNotLogical;
        }

        /// <summary>
        /// Performs additional actions when the mouse has entered the bounds content of this
        /// element.
        /// </summary>
        /// <param name="sender">The sender of this event.</param>
        /// <param name="e">The mouse events arguments supplied by the caller.</param>
        private void OnBoundsContainerMouseEnter(object sender, MouseEventArgs e) {
            _mouseInsideBounds = true;
            OnIsMouseOverChanged();
        }

        /// <summary>
        /// Performs additional actions when the mouse has left the bounds content of this
        /// element.
        /// </summary>
        /// <param name="sender">The sender of this event.</param>
        /// <param name="e">The mouse events arguments supplied by the caller.</param>
        private void OnBoundsContainerMouseLeave(object sender, MouseEventArgs e) {
            _mouseInsideBounds = false;
            OnIsMouseOverChanged();
        }

        /// <summary>
        /// Handles the change of value for the <see cref="Content"/> property.
        /// </summary>
        /// <param name="oldContent">
        /// The old content value for this element.
        /// </param>
        /// <param name="newContent">
        /// The new content value for this element.
        /// </param>
        private void OnContentChanged(object oldContent, object newContent) {
            // The old value is removed on every change, even when the flags say the content is not
            // logical.
            RemoveLogicalChild(oldContent);
            if (!_contentIsNotLogical) {
                bool addToThis = true;
                DependencyObject dependencyObject = newContent as DependencyObject;
                if (dependencyObject != null) {
                    DependencyObject parent = LogicalTreeHelper.GetParent(dependencyObject);
                    if (parent != null) {
                        // When this tab is templated and the content's current parent is one of
                        // its ancestors, the content stays with that parent. Otherwise it is
                        // detached from its old parent first, because an element can have only one
                        // logical parent.
                        if (TemplatedParent != null && TreeNavigation.HasVisualOrLogicalAncestor(this, parent)) {
                            addToThis = false;
                        }
                        else {
                            ControlExtensions.RemoveLogicalChildHelper(parent, newContent);
                        }
                    }
                }

                if (addToThis) {
                    AddLogicalChild(newContent);
                }
            }

            // Only the selected tab mirrors its content into the owning group, which shows the
            // selected item's content.
            if (IsSelected) {
                RsViewGroupControl owner = GroupControlParent;
                if (owner != null) {
                    // The disconnected marker is an internal placeholder, so the owner receives
                    // null instead.
                    if (newContent == DisconnectedItem) {
                        newContent = null;
                    }

                    owner.Content = newContent;
                }
            }
        }

        /// <summary>
        /// Handles the change of value for the <see cref="ContentTemplate"/> property.
        /// </summary>
        /// <param name="newTemplate">
        /// The new template value for the property.
        /// </param>
        private void OnContentTemplateChanged(DataTemplate newTemplate) {
            if (IsSelected) {
                RsViewGroupControl owner = GroupControlParent;
                if (owner != null) {
                    owner.ContentTemplate = newTemplate;
                }
            }
        }

        /// <summary>
        /// Handles the change of value for the <see cref="ContentTemplateSelector"/> property.
        /// </summary>
        /// <param name="newSelector">
        /// The new template value for the property.
        /// </param>
        private void OnContentTemplateSelectorChanged(DataTemplateSelector newSelector) {
            if (IsSelected) {
                RsViewGroupControl owner = GroupControlParent;
                if (owner != null) {
                    owner.ContentTemplateSelector = newSelector;
                }
            }
        }

        /// <summary>
        /// Handles the change of value for the <see cref="HideTab"/> property.
        /// </summary>
        private void OnHideTabChanged() {
            GroupControlParent?.OnChildHideTabValueChanged();
        }

        /// <summary>
        /// Called when this item is reordered within the parent item group control.
        /// </summary>
        /// <param name="index">
        /// The new index for this pane.
        /// </param>
        private void OnReordered(int index) {
            RaiseEvent(new ViewGroupItemReorderedEventArgs(index, this));
        }

        /// <summary>
        /// Handles the change of value for the <see cref="RsViewGroupItemControl.Title"/>
        /// property.
        /// </summary>
        /// <param name="newTitle">
        /// The new title value for this element.
        /// </param>
        private void OnTitleChanged(string newTitle) {
            if (IsSelected) {
                RsViewGroupControl owner = GroupControlParent;
                if (owner != null) {
                    owner.TitleContent = newTitle;
                }
            }
        }

        /// <summary>
        /// Handles the change of value for the <see cref="TitleContent"/> property.
        /// </summary>
        /// <param name="oldTitle">
        /// The old title content value for this element.
        /// </param>
        /// <param name="newTitle">
        /// The new title content value for this element.
        /// </param>
        private void OnTitleContentChanged(object oldTitle, object newTitle) {
            RemoveLogicalChild(oldTitle);
            if (!_titleIsNotLogical) {
                bool addToThis = true;
                DependencyObject dependencyObject = newTitle as DependencyObject;
                if (dependencyObject != null) {
                    DependencyObject parent = LogicalTreeHelper.GetParent(dependencyObject);
                    if (parent != null) {
                        if (TemplatedParent != null && TreeNavigation.HasVisualOrLogicalAncestor(this, parent)) {
                            addToThis = false;
                        }
                        else {
                            ControlExtensions.RemoveLogicalChildHelper(parent, newTitle);
                        }
                    }
                }

                if (addToThis) {
                    AddLogicalChild(newTitle);
                }
            }

            if (IsSelected) {
                RsViewGroupControl owner = GroupControlParent;
                if (owner != null) {
                    if (newTitle == DisconnectedItem) {
                        newTitle = null;
                    }

                    owner.TitleContent = newTitle;
                }
            }
        }

        /// <summary>
        /// Handles the change of value for the <see cref="TitleContentTemplate"/> property.
        /// </summary>
        /// <param name="newTemplate">
        /// The new template value for the property.
        /// </param>
        private void OnTitleContentTemplateChanged(DataTemplate newTemplate) {
            if (IsSelected) {
                RsViewGroupControl owner = GroupControlParent;
                if (owner != null) {
                    owner.TitleContentTemplate = newTemplate;
                }
            }
        }

        /// <summary>
        /// Handles the change of value for the <see cref="TitleContentTemplateSelector"/>
        /// property.
        /// </summary>
        /// <param name="newSelector">
        /// The new template value for the property.
        /// </param>
        private void OnTitleContentTemplateSelectorChanged(DataTemplateSelector newSelector) {
            if (IsSelected) {
                RsViewGroupControl owner = GroupControlParent;
                if (owner != null) {
                    owner.TitleContentTemplateSelector = newSelector;
                }
            }
        }

        /// <summary>
        /// Handles the change of value for the <see cref="TitleToolTip"/> property.
        /// </summary>
        /// <param name="newToolTip">
        /// The new item tool tip value for this element.
        /// </param>
        private void OnTitleToolTipChanged(string newToolTip) {
            if (IsSelected) {
                RsViewGroupControl owner = GroupControlParent;
                if (owner != null) {
                    owner.TitleToolTip = newToolTip;
                }
            }
        }

        /// <summary>
        /// Called when the current element is torn away from the group.
        /// </summary>
        /// <param name="relativePoint">
        /// The point that the user grabbed the item on.
        /// </param>
        private void OnTorn(Point relativePoint) {
            RaiseEvent(new ViewGroupItemTornEventArgs(relativePoint, this));
        }

        /// <summary>
        /// Defines the collections of methods used in allowing the user to drag around the
        /// control that represents our group item.
        /// </summary>
        private class DragController {
            /// <summary>
            /// The group item control being controlled.
            /// </summary>
            private readonly RsViewGroupItemControl _element;

            /// <summary>
            /// The items host of the group inside which the item is dragged.
            /// </summary>
            private FrameworkElement _container;

            /// <summary>
            /// A value indicating whether the drag operation is currently in progress.
            /// </summary>
            private bool _dragging;

            /// <summary>
            /// The index of the item during the drag process.
            /// </summary>
            private int _previousIndex;

            /// <summary>
            /// The point where the left mouse button was pressed.
            /// </summary>
            private Point _startingRelativePoint;

            /// <summary>
            /// The index of the item at the start of the drag operation.
            /// </summary>
            private int _startIndex;

            /// <summary>
            /// A value indicating whether the drag operation has become a torn operation.
            /// </summary>
            private bool _torn;

            /// <summary>
            /// The group that is being dragged around.
            /// </summary>
            private RsViewGroupControl _group;

            /// <summary>
            /// The screen position that the mouse was when a reorder occured.
            /// </summary>
            private double _onMoveScreenPosition;

            /// <summary>
            /// The position that the drag point was at when the drag operation started.
            /// </summary>
            private Point _originScreenPosition;

            /// <summary>
            /// The screen position the move event occurred during the previous cycle.
            /// </summary>
            private Point _previousScreenPosition;

            /// <summary>
            /// Initializes a new instance of the
            /// <see cref="DragController"/> class.
            /// </summary>
            /// <param name="element">
            /// The element that is being dragged around.
            /// </param>
            public DragController(RsViewGroupItemControl element) {
                _element = element;
            }

            /// <summary>
            /// Finishes the current drag operation.
            /// </summary>
            public void FinishDragOperation() {
                // Every release path (button up, lost capture, move without a pressed button,
                // tear) calls this method, and the _dragging guard makes repeated calls harmless.
                if (_dragging) {
                    if (!_torn) {
                        int index = _group.Items.IndexOf(_element);
                        if (_startIndex != index) {
                            DockingEvents.RaiseLayoutItemsChangedEvent(_group);
                        }
                    }

                    // _dragging is cleared before capture is released, because releasing capture
                    // raises LostMouseCapture, which calls back into this method; the cleared flag
                    // turns that call into a no-op.
                    _dragging = false;
                    if (_element.IsMouseCaptured) {
                        _element.ReleaseMouseCapture();
                    }
                }
            }

            /// <summary>
            /// Starts the drag operation.
            /// </summary>
            /// <param name="e">
            /// The mouse event arguments used to start the drag operation.
            /// </param>
            public void StartDragOperation(MouseButtonEventArgs e) {
                // A drag only begins once mouse capture succeeds, so later move and release events
                // keep arriving here even when the pointer leaves the tab; a second button press
                // during a drag is ignored because _dragging is already set.
                if (!_dragging && _element.CaptureMouse()) {
                    SetContainer();
                    _torn = false;
                    _dragging = true;
                    Point origin = e.GetPosition(_element);
                    _startingRelativePoint = origin;
                    // The start index is recorded so FinishDragOperation can compare it with the
                    // final index and raise the layout change only when the order really changed.
                    _startIndex = _group.Items.IndexOf(_element);
                    _originScreenPosition = _element.PointToScreen(origin);
                    _previousScreenPosition = _originScreenPosition;
                    // -1 means no reorder has happened yet, so the first hover over another tab is
                    // never blocked by ShouldReorder.
                    _previousIndex = -1;
                }
            }

            /// <summary>
            /// Updates the current drag operation.
            /// </summary>
            /// <param name="e">
            /// The mouse event arguments used to update the drag operation.
            /// </param>
            public void UpdateDragOperation(MouseEventArgs e) {
                if (_dragging) {
                    Point relative = e.GetPosition(_element);
                    Point screenPoint = _element.PointToScreen(relative);
                    // Moves that report the same screen point are skipped, which stops repeated
                    // reorder or tear checks when the pointer has not moved.
                    if (screenPoint != _previousScreenPosition) {
                        if (IsOutsideOfContainer(e, relative)) {
                            OnTorn();
                        }
                        else {
                            OnMoved(e, screenPoint);
                        }
                    }

                    // The previous position is stored even when nothing was done, so the next
                    // comparison is always against the most recent event.
                    _previousScreenPosition = screenPoint;
                }
            }

            /// <summary>
            /// Checks the position of the mouse relative to the specified element
            /// </summary>
            /// <param name="e">The mouse event arugments for the current mouse event</param>
            /// <param name="element">The element that is being checked</param>
            /// <returns>True if inside the specified element</returns>
            private bool IsInsideOfElement(MouseEventArgs e, UIElement element) {
                Point relativePoint = e.GetPosition(element);
                Size size = default(Size);
                // A tab that is not Visible is measured as zero size, so in practice it is never
                // hit and cannot be a reorder target.
                if (element.Visibility == Visibility.Visible)
                    size = element.RenderSize;
                bool isContaining = true;
                if (relativePoint.X < 0 || relativePoint.X > size.Width ||
                    relativePoint.Y < 0 || relativePoint.Y > size.Height)
                    isContaining = false;

                return isContaining;
            }

            /// <summary>
            /// Determines whether the current event is outside of the parent container for the item group.
            /// </summary>
            /// <param name="e">The mouse event arugments.</param>
            /// <param name="relative">The relative point within the current item control.</param>
            /// <returns>True if the mouse is outside of the parent group control; False otherwise.</returns>
            private bool IsOutsideOfContainer(MouseEventArgs e, Point relative) {
                // Leaving the items host on any side tears the tab out of the group instead of
                // reordering it.
                Point parentRelativePoint = e.GetPosition(_container);
                Size parentSize = _container.RenderSize;
                if (parentRelativePoint.X < 0 || parentRelativePoint.X > parentSize.Width ||
                    parentRelativePoint.Y < 0 || parentRelativePoint.Y > parentSize.Height)
                    return true;

                // For the last visible tab, dragging past its right edge counts as a tear even
                // while the pointer is still inside the items host.
                if (RsViewGroupControlPanel.GetIsLastVisibleItem(_element))
                    return relative.X > _element.RenderSize.Width;

                return false;
            }

            /// <summary>
            /// Gets called whenever the element is moved
            /// </summary>
            /// <param name="e">The mouse event arugments for the current move event</param>
            /// <param name="screenPosition">The changes screen position</param>
            private void OnMoved(MouseEventArgs e, Point screenPosition) {
                foreach (RsViewGroupItemControl view in _group.Views) {
                    if (IsInsideOfElement(e, view)) {
                        // While over its own tab the item resets _previousIndex, so moving back
                        // onto a neighbour can reorder again in either direction.
                        if (_element == view) {
                            _previousIndex = -1;
                            return;
                        }
                        int index = ControlExtensions.IndexFromContainer(_group, _element);
                        int nextIndex = ControlExtensions.IndexFromContainer(_group, view);
                        if (!ShouldReorder(index, nextIndex, screenPosition))
                            return;

                        OnReordered(index, nextIndex, screenPosition);
                        return;
                    }
                }
            }

            /// <summary>
            /// Gets called when a reorder occurs
            /// </summary>
            /// <param name="index">The current index of the dragged item</param>
            /// <param name="nextIndex">The new index of the dragged item</param>
            /// <param name="screenPosition">The screen position of the drag operation</param>
            private void OnReordered(int index, int nextIndex, Point screenPosition) {
                // Only X is recorded, because ShouldReorder compares horizontal movement only.
                _onMoveScreenPosition = screenPosition.X;
                _previousIndex = index;
                _element.OnReordered(nextIndex);
            }

            /// <summary>
            /// Gets called when a torn operation occurs
            /// </summary>
            private void OnTorn() {
                // _torn must be set before FinishDragOperation runs, so that finishing skips the
                // reorder layout event and only releases capture.
                _torn = true;
                FinishDragOperation();
                // The point passed on is where the user first grabbed the tab, not the current
                // pointer position, so the torn view can keep the same grab offset.
                _element.OnTorn(_startingRelativePoint);
            }

            /// <summary>
            /// Sets the container inside which the item is being dragged around
            /// </summary>
            private void SetContainer() {
                // The group and host are looked up when each drag starts, so a tab moved into
                // another group drags against its current owner.
                ItemsControl owner = ItemsControl.ItemsControlFromItemContainer(_element);
                _group = owner as RsViewGroupControl;
                _container = TreeNavigation.GetItemsHost(_group);
            }

            /// <summary>
            /// Determines whether the group is allowed to re-order its items in the tabs control.
            /// </summary>
            /// <param name="index">The current index of the dragged item.</param>
            /// <param name="nextIndex">The index of the item the mouse is over.</param>
            /// <param name="screenPosition">The screen position of the drag operation.</param>
            /// <returns>True if the items should be reordered; otherwise false.</returns>
            private bool ShouldReorder(int index, int nextIndex, Point screenPosition) {
                // After swapping with a tab, the pointer usually lands on that same tab in its new
                // place. The swap is only repeated when the pointer keeps moving in the direction
                // of travel; for example, with index 2 and nextIndex 3, a swap recorded at X = 400
                // and a current X of 390 returns false, so the two tabs do not flip back and
                // forth.
                if (_previousIndex == nextIndex) {
                    if (index < nextIndex) {
                        if (screenPosition.X < _onMoveScreenPosition)
                            return false;
                    }
                    else {
                        if (screenPosition.X > _onMoveScreenPosition)
                            return false;
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Represents an item template class that can be used when creating bookmarks for
        /// this instance.
        /// </summary>
        private class MyDataTemplateSelector : ItemContainerTemplateSelector {
            private readonly RsDockingView _view;

            public MyDataTemplateSelector(RsDockingView view) {
                _view = view;
            }

            public override DataTemplate SelectTemplate(object item, ItemsControl parentItemsControl) {
                return _view.ContextItemTemplate;
            }
        }
    }
}
