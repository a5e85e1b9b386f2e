using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using LORVIVIO.Editor.Controls.Helpers;
using LORVIVIO.Editor.View;
using LORVIVIO.Interop.Microsoft.Windows;

namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// Provides an editor that allows users to type in "tag" values.
    /// </summary>
    public class RsTagEditor : Control
    {
        #region Routed Commands
        /// <summary>
        /// Represents the routed command that is excecuted when an item has been added to
        /// <see cref="RsTagEditor"/>.
        /// </summary>
        private static SolvitraRoutedCommand TagAddedRoutedCommand;

        /// <summary>
        /// Represents the routed command that is excecuted when an item that wt not in the item
        /// source in the <see cref="RsTagEditor"/>.
        /// </summary>
        private static SolvitraRoutedCommand TagCreatedRoutedCommand;

        /// <summary>
        /// Gets the value that represents the routed command that is excecuted when an item has
        /// been added to <see cref="RsTagEditor"/>.
        /// </summary>
        public static SolvitraRoutedCommand TagAdded
        {
            get
            {
                // The command is created lazily on first access, not thread-safely; this is
                // intended for UI-thread access only.
                if (TagAddedRoutedCommand == null)
                {
                    TagAddedRoutedCommand =
                        new SolvitraRoutedCommand("TagAdded", typeof(RsTagEditor), new System.Windows.Input.InputGestureCollection(), null, null);
                }
                return TagAddedRoutedCommand;
            }
        }

        /// <summary>
        /// Gets the value that represents the routed command that is excecuted when an item that
        /// wt not in the item source in the <see cref="RsTagEditor"/>.
        /// </summary>
        public static SolvitraRoutedCommand TagCreated
        {
            get
            {
                if (TagCreatedRoutedCommand == null)
                {
                    TagCreatedRoutedCommand =
                        new SolvitraRoutedCommand("TagCreated", typeof(RsTagEditor), new System.Windows.Input.InputGestureCollection(), null, null);
                }
                return TagCreatedRoutedCommand;
            }
        }
        #endregion Routed Commands

        #region Dependency Property Delcarations
        /// <summary>
        /// Represents the dependency property for the
        /// <see cref="CommitOnFocusLost"/> property.
        /// </summary>
        public static readonly DependencyProperty CommitOnFocusLostProperty;

        /// <summary>
        /// Represents the depdency property for the <see cref="ItemsSource"/> property.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty;

        /// <summary>
        /// Represents the dependency property for the <see cref="FilteredItemsSource"/>
        /// property.
        /// </summary>
        public static readonly DependencyProperty FilteredItemsSourceProperty;

        /// <summary>
        /// Represents the dependency property for the <see cref="PresenterItemsSource"/>
        /// property.
        /// </summary>
        public static readonly DependencyProperty PresenterItemsSourceProperty;

        /// <summary>
        /// Represents the dependency property for the <see cref="ShownTagContainerStyle"/>
        /// property.
        /// </summary>
        public static readonly DependencyProperty ShownTagContainerStyleProperty;

        /// <summary>
        /// Represents the dependency property for the
        /// <see cref="ShownTagContainerStyleSelector"/> property.
        /// </summary>
        public static readonly DependencyProperty ShownTagContainerStyleSelectorProperty;

        /// <summary>
        /// Represents the dependency property for the <see cref="ShownTagsSource"/> property.
        /// </summary>
        public static readonly DependencyProperty ShownTagsSourceProperty;

        /// <summary>
        /// Represents the dependency property for the <see cref="PresenterItemStyleSelector"/>
        /// property.
        /// </summary>
        internal static readonly DependencyProperty PresenterItemStyleSelectorProperty;

        /// <summary>
        /// Represents the dependency property for the
        /// <see cref="ItemsSourceItemTemplateSelector"/> property.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceItemTemplateSelectorProperty;

        /// <summary>
        /// Represents the dependency property for the
        /// <see cref="ItemsSourceItemTemplate"/> property.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceItemTemplateProperty;

        /// <summary>
        /// Represents the dependency property for the
        /// <see cref="ShownItemsTemplateSelector"/> property.
        /// </summary>
        public static readonly DependencyProperty ShownItemsTemplateSelectorProperty;

        /// <summary>
        /// Represents the dependency property for the
        /// <see cref="ShownItemsTemplate"/> property.
        /// </summary>
        public static readonly DependencyProperty ShownItemsTemplateProperty;

        /// <summary>
        /// Represents the dependency property for the <see cref="TagAddedCommand"/>
        /// property.
        /// </summary>
        public static readonly DependencyProperty TagAddedCommandProperty;

        /// <summary>
        /// Represents the dependency property for the <see cref="TagRemovedCommand"/>
        /// property.
        /// </summary>
        public static readonly DependencyProperty TagRemovedCommandProperty;

        /// <summary>
        /// Represents the dependency property for the <see cref="TagCreatedCommand"/>
        /// property.
        /// </summary>
        public static readonly DependencyProperty TagCreatedCommandProperty;

        /// <summary>
        /// Defines the default value to use for the <see cref="ItemsSource"/> dependency
        /// property.
        /// </summary>
        private static readonly IEnumerable DefaultItemsSource = null;

        /// <summary>
        /// Defines the default style selector to use for the
        /// <see cref="PresenterItemStyleSelector"/> property.
        /// </summary>
        private static readonly StyleSelector DefaultPresenterItemStyleSelector = null;

        /// <summary>
        /// Defines the default style to use for the <see cref="ShownTagContainerStyle"/>
        /// property.
        /// </summary>
        private static readonly Style DefaultShownTagContainerStyle = null;

        /// <summary>
        /// Defines the default style selector to use for the
        /// <see cref="ShownTagContainerStyleSelector"/> property.
        /// </summary>
        private static readonly StyleSelector DefaultShownTagContainerStyleSelector = null;

        /// <summary>
        /// Defines the default value to use for the <see cref="ShownTagsSource"/> dependency
        /// property.
        /// </summary>
        private static readonly IEnumerable DefaultShownTagsSource = null;

        /// <summary>
        /// A reference to the internal disconnected item value as defined by the framework
        /// BindingExpressionBase implementation.
        /// </summary>
        private static readonly object DisconnectedItem;

        /// <summary>
        /// Used as a dependency property key to the read only dependency property for the
        /// <see cref="FilteredItemsSource"/> property.
        /// </summary>
        private static readonly DependencyPropertyKey FilteredItemsSourcePropertyKey;

        /// <summary>
        /// Used as a dependency property key to the read only dependency property for the
        /// <see cref="PresenterItemsSource"/> property.
        /// </summary>
        private static readonly DependencyPropertyKey PresenterItemsSourcePropertyKey;
        #endregion Dependency Property Delcarations

        #region Fields
        /// <summary>
        /// /// Flag indicating whether the tag editor was closed due to an escape key.
        /// </summary>
        private bool _closedDueToEscape;

        /// <summary>
        /// Indicates whether the context menu for this tag editor is currently open.
        /// </summary>
        private bool _isContextMenuOpen;

        /// <summary>
        /// Holds a reference to the text box that will allow entry
        /// </summary>
        private TextBox _textbox;

        /// <summary>
        /// Backing field for the <see cref="HighlightedContainer"/> property.
        /// </summary>
        private RsTagEditorListItem _highlightedContainer;

        /// <summary>
        /// Backing field for the <see cref="HightlightedItem"/> property.
        /// </summary>
        private object _highlightedItem;

        /// <summary>
        /// Stores the type that is used as the second parameter to the system
        /// <i>NavigateByLine</i> method.
        /// </summary>
        private Type _itemNavigateArgsType;

        /// <summary>
        /// A reference to the private method <i>NavigateByLine</i> on the selector combo
        /// box.
        /// </summary>
        private MethodInfo _navigateByLine;

        /// <summary>
        /// Represents a value indicating whether the reflection fields have been initialised
        /// by the <see cref="TagEditorList"/> and that they are valid.
        /// </summary>
        private bool _validReflectionValues;

        /// <summary>
        /// Represents the current items representing the shown tags.
        /// </summary>
        private ItemsControl _shownItemsContainer;
        #endregion Fields

        #region Constructor
        /// <summary>
        /// Initializes static members of the <see cref="RsTagEditor"/> class.
        /// </summary>
        [SuppressMessage(
            "Microsoft.Maintainability",
            "CA1506:AvoidExcessiveClassCoupling",
            Justification = "Large function but essentially just registering routed commands.")]
        static RsTagEditor()
        {
            // IsDropDownOpen reuses the ComboBox property with its own callbacks, so coercion and
            // capture handling here apply only to this editor.
            ComboBox.IsDropDownOpenProperty.AddOwner(
                typeof(RsTagEditor),
                new FrameworkPropertyMetadata(
                    new PropertyChangedCallback(OnIsDropDownOpenChanged),
                    new CoerceValueCallback(CoerceIsDropDownOpen)));

            TextBoxBase.IsReadOnlyProperty.AddOwner(
                typeof(RsTagEditor),
                new FrameworkPropertyMetadata(
                    false,
                    new PropertyChangedCallback(OnIsReadOnlyChanged)));

            CommitOnFocusLostProperty =
                DependencyProperty.Register(
                "CommitOnFocusLost",
                typeof(bool),
                typeof(RsTagEditor),
                new FrameworkPropertyMetadata(false));

            ItemsSourceProperty =
                DependencyProperty.Register(
                "ItemsSource",
                typeof(IEnumerable),
                typeof(RsTagEditor),
                new FrameworkPropertyMetadata(
                    RsTagEditor.DefaultItemsSource, OnSourceCollectionChanged));

            FilteredItemsSourcePropertyKey =
                DependencyProperty.RegisterReadOnly(
                "FilteredItemsSource",
                typeof(ICollectionView),
                typeof(RsTagEditor),
                new FrameworkPropertyMetadata(null as PropertyChangedCallback));

            FilteredItemsSourceProperty = FilteredItemsSourcePropertyKey.DependencyProperty;

            PresenterItemsSourcePropertyKey =
                DependencyProperty.RegisterReadOnly(
                "PresenterItemsSource",
                typeof(TagEditorCompositeCollection),
                typeof(RsTagEditor),
                new FrameworkPropertyMetadata(null as PropertyChangedCallback));

            PresenterItemsSourceProperty = PresenterItemsSourcePropertyKey.DependencyProperty;

            PresenterItemStyleSelectorProperty =
                DependencyProperty.Register(
                "PresenterItemStyleSelector",
                typeof(StyleSelector),
                typeof(RsTagEditor),
                new FrameworkPropertyMetadata(RsTagEditor.DefaultPresenterItemStyleSelector));

            ShownTagContainerStyleProperty =
                DependencyProperty.Register(
                "ShownTagContainerStyle",
                typeof(Style),
                typeof(RsTagEditor),
                new FrameworkPropertyMetadata(RsTagEditor.DefaultShownTagContainerStyle));

            ShownTagContainerStyleSelectorProperty =
                DependencyProperty.Register(
                "ShownTagContainerStyleSelector",
                typeof(StyleSelector),
                typeof(RsTagEditor),
                new FrameworkPropertyMetadata(RsTagEditor.DefaultShownTagContainerStyleSelector));

            ShownTagsSourceProperty =
                DependencyProperty.Register(
                "ShownTagsSource",
                typeof(IEnumerable),
                typeof(RsTagEditor),
                new FrameworkPropertyMetadata(
                    RsTagEditor.DefaultShownTagsSource,
                    OnSourceCollectionChanged));

            TagAddedCommandProperty =
                DependencyProperty.Register(
                "TagAddedCommand",
                typeof(ICommand),
                typeof(RsTagEditor));

            TagCreatedCommandProperty =
                DependencyProperty.Register(
                "TagCreatedCommand",
                typeof(ICommand),
                typeof(RsTagEditor));

            TagRemovedCommandProperty =
                DependencyProperty.Register(
                "TagRemovedCommand",
                typeof(ICommand),
                typeof(RsTagEditor));

            ItemsSourceItemTemplateSelectorProperty =
                DependencyProperty.Register(
                "ItemsSourceItemTemplateSelector",
                typeof(DataTemplateSelector),
                typeof(RsTagEditor),
                new PropertyMetadata(null as PropertyChangedCallback));

            ItemsSourceItemTemplateProperty =
                DependencyProperty.Register(
                "ItemsSourceItemTemplate",
                typeof(DataTemplate),
                typeof(RsTagEditor),
                new PropertyMetadata(null as PropertyChangedCallback));

            ShownItemsTemplateSelectorProperty =
                DependencyProperty.Register(
                "ShownItemsTemplateSelector",
                typeof(DataTemplateSelector),
                typeof(RsTagEditor),
                new PropertyMetadata(null as PropertyChangedCallback));

            ShownItemsTemplateProperty =
                DependencyProperty.Register(
                "ShownItemsTemplate",
                typeof(DataTemplate),
                typeof(RsTagEditor),
                new PropertyMetadata(null as PropertyChangedCallback));

            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(RsTagEditor),
                new FrameworkPropertyMetadata(typeof(RsTagEditor)));

            // Input
            EventManager.RegisterClassHandler(
                typeof(RsTagEditor),
                Mouse.MouseWheelEvent,
                new MouseWheelEventHandler(RsTagEditor.OnMouseWheel),
                true);

            EventManager.RegisterClassHandler(
               typeof(RsTagEditor),
               Mouse.LostMouseCaptureEvent,
               new MouseEventHandler(RsTagEditor.OnLostMouseCapture));

            EventManager.RegisterClassHandler(
                typeof(RsTagEditor),
                Mouse.MouseDownEvent,
                new MouseButtonEventHandler(RsTagEditor.OnMouseButtonDown),
                true);

            // Popup behavior
            EventManager.RegisterClassHandler(
                typeof(RsTagEditor),
                ContextMenuService.ContextMenuOpeningEvent,
                new ContextMenuEventHandler(RsTagEditor.OnContextMenuOpen),
                true);

            EventManager.RegisterClassHandler(
                typeof(RsTagEditor),
                ContextMenuService.ContextMenuClosingEvent,
                new ContextMenuEventHandler(RsTagEditor.OnContextMenuClose),
                true);

            // This runs last in the static constructor. The reflection lookup does not depend on
            // the registrations above.
            DisconnectedItem = RsTagEditor.CreateDisconnectedItemReference();
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="RsTagEditor"/> class.
        /// </summary>
        public RsTagEditor()
        {
            Mouse.AddPreviewMouseDownOutsideCapturedElementHandler(
                this, this.OnMouseDownOutsideCapturedElement);

            // The presenter selector reads ShownTagContainerStyle and its selector from this
            // instance when asked, so changing them later affects newly styled containers.
            this.PresenterItemStyleSelector = new PresenterStyleSelector(this);
            // This marks the editor for the helper that suppresses the system undo.
            AttachedDependencyProperties.TextBoxProperties.SetSuppressSystemUndo(this, true);
        }
        #endregion Constructor

        #region Properties
        /// <summary>
        /// Gets or sets a value indicating whether the drop-down portion of the
        /// <see cref="RsTagEditor"/> is open.
        /// </summary>
        public bool IsDropDownOpen
        {
            get { return (bool)this.GetValue(ComboBox.IsDropDownOpenProperty); }
            set { this.SetValue(ComboBox.IsDropDownOpenProperty, value); }
        }

        /// <summary>
        /// Gets or sets if the drop-down portion of the <see cref="RsTagEditor"/> control is
        /// read-only.
        /// </summary>
        public bool IsReadOnly
        {
            get { return (bool)this.GetValue(TextBoxBase.IsReadOnlyProperty); }
            set { this.SetValue(TextBoxBase.IsReadOnlyProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the editor will commit a tag value if
        /// focus is lost rather than clearing the content.
        /// </summary>
        public bool CommitOnFocusLost
        {
            get { return (bool)this.GetValue(CommitOnFocusLostProperty); }
            set { this.SetValue(CommitOnFocusLostProperty, value); }
        }

        /// <summary>
        /// Gets or sets the <see cref="IEnumerable"/> instance that holds the set of items
        /// to display in the drop down list.
        /// </summary>
        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)this.GetValue(RsTagEditor.ItemsSourceProperty); }
            set { this.SetValue(RsTagEditor.ItemsSourceProperty, value); }
        }

        /// <summary>
        /// Gets the <see cref="ICollectionView"/> instance that is created initially from
        /// the <see cref="ItemsSource"/> property for filtering of the items source.
        /// </summary>
        public ICollectionView FilteredItemsSource
        {
            get { return (ICollectionView)this.GetValue(RsTagEditor.FilteredItemsSourceProperty); }
            private set { this.SetValue(RsTagEditor.FilteredItemsSourcePropertyKey, value); }
        }

        /// <summary>
        /// Gets or sets the <see cref="DataTemplateSelector"/> instance that will provide
        /// the strategy for what data template to apply to each item container in the items
        /// list based on the item itself.
        /// </summary>
        public DataTemplateSelector ItemsSourceItemTemplateSelector
        {
            get
            {
                return (DataTemplateSelector)this.GetValue(
                    RsTagEditor.ItemsSourceItemTemplateSelectorProperty);
            }
            set
            {
                this.SetValue(
                    RsTagEditor.ItemsSourceItemTemplateSelectorProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="DataTemplate"/> instance that will be applied to the
        /// items of the shown tags list.
        /// </summary>
        public DataTemplate ShownItemsTemplate
        {
            get
            {
                return (DataTemplate)this.GetValue(RsTagEditor.ShownItemsTemplateProperty);
            }
            set
            {
                this.SetValue(RsTagEditor.ShownItemsTemplateProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="DataTemplateSelector"/> instance that will provide
        /// the strategy for what data template to apply to each item container in the items
        /// list based on the item itself.
        /// </summary>
        public DataTemplateSelector ShownItemsTemplateSelector
        {
            get
            {
                return (DataTemplateSelector)this.GetValue(
                    RsTagEditor.ShownItemsTemplateSelectorProperty);
            }
            set
            {
                this.SetValue(
                    RsTagEditor.ShownItemsTemplateSelectorProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="DataTemplate"/> instance that will be applied to the
        /// items of the items source list.
        /// </summary>
        public DataTemplate ItemsSourceItemTemplate
        {
            get
            {
                return (DataTemplate)this.GetValue(
                    RsTagEditor.ItemsSourceItemTemplateProperty);
            }
            set
            {
                this.SetValue(RsTagEditor.ItemsSourceItemTemplateProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="ICommand"/> that gets executed when a tag is added via
        /// this tag editor.
        /// </summary>
        public ICommand TagAddedCommand
        {
            get { return (ICommand)this.GetValue(TagAddedCommandProperty); }
            set { this.SetValue(TagAddedCommandProperty, value); }
        }

        /// <summary>
        /// Gets or sets the <see cref="ICommand"/> that gets executed when a new tag is
        /// created via this tag editor.
        /// </summary>
        public ICommand TagCreatedCommand
        {
            get { return (ICommand)this.GetValue(TagCreatedCommandProperty); }
            set { this.SetValue(TagCreatedCommandProperty, value); }
        }

        /// <summary>
        /// Gets or sets the <see cref="ICommand"/> that gets executed whena tag gets removed
        /// via this tag editor.
        /// </summary>
        public ICommand TagRemovedCommand
        {
            get { return (ICommand)this.GetValue(TagRemovedCommandProperty); }
            set { this.SetValue(TagRemovedCommandProperty, value); }
        }

        /// <summary>
        /// Gets or sets the <see cref="CompositeCollection"/> that represents the tags and
        /// control representing the tags and text field that has been shown in this tag
        /// editor.
        /// </summary>
        public CompositeCollection PresenterItemsSource
        {
            get
            {
                return (CompositeCollection)this.GetValue(
                    RsTagEditor.PresenterItemsSourceProperty);
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="Style"/> that is applied to each tag represented by
        /// this control.
        /// </summary>
        public Style ShownTagContainerStyle
        {
            get { return (Style)this.GetValue(ShownTagContainerStyleProperty); }
            set { this.SetValue(ShownTagContainerStyleProperty, value); }
        }

        /// <summary>
        /// Gets or sets the <see cref="StyleSelector"/> that provides the strategy for what
        /// <see cref="Style"/> to apply to each tag represented by this control.
        /// </summary>
        public StyleSelector ShownTagContainerStyleSelector
        {
            get { return (StyleSelector)this.GetValue(ShownTagContainerStyleSelectorProperty); }
            set { this.SetValue(ShownTagContainerStyleSelectorProperty, value); }
        }

        /// <summary>
        /// Gets or sets the <see cref="IEnumerable"/> instance that holds the set of items
        /// to display in the drop down list.
        /// </summary>
        public IEnumerable ShownTagsSource
        {
            get { return (IEnumerable)this.GetValue(ShownTagsSourceProperty); }
            set { this.SetValue(ShownTagsSourceProperty, value); }
        }

        /// <summary>
        /// Gets value representing the tag editor list item that is currently highlighted.
        /// </summary>
        public RsTagEditorListItem HighlightedContainer
        {
            get { return _highlightedContainer; }
            set
            {
                // The old container is un-highlighted before the swap, so at most one item shows
                // as highlighted.
                if (_highlightedContainer != null)
                {
                    _highlightedContainer.SetIsHighlighted(false);
                }

                _highlightedContainer = value;

                if (_highlightedContainer != null)
                {
                    _highlightedContainer.SetIsHighlighted(true);
                    // Setting a container also mirrors its DataContext into HighlightedItem.
                    // Setting null clears both.
                    this.HighlightedItem = _highlightedContainer.DataContext;
                }
                else
                {
                    this.HighlightedItem = null;
                }
            }
        }

        /// <summary>
        /// Gets the value that represents the data of the tag editor list item that is
        /// currently highlighted.
        /// </summary>
        public object HighlightedItem
        {
            get { return _highlightedItem; }
            set { _highlightedItem = value; }
        }

        /// <summary>
        /// Gets or sets the <see cref="StyleSelector"/> instance used to determine what
        /// style to apply to the items in the presenter for this tag editor.
        /// </summary>
        internal StyleSelector PresenterItemStyleSelector
        {
            get { return (StyleSelector)this.GetValue(PresenterItemStyleSelectorProperty); }
            set { this.SetValue(PresenterItemStyleSelectorProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the context menu for this tag editor is
        /// currently open.
        /// </summary>
        private bool IsContextMenuOpen
        {
            get { return _isContextMenuOpen; }
            set { _isContextMenuOpen = value; }
        }

        /// <summary>
        /// Gets value representing the child items panel control as found within the control
        /// template applied to this control.
        /// </summary>
        private Panel ChildItemsPanel
        {
            get
            {
                DependencyObject child = this.GetTemplateChild("PART_ShownTagPresenter");
                // This throws if the template has no PART_ShownTagPresenter, because the child is
                // used without a null check.
                return child.GetVisualDescendent<Panel>();
            }
        }

        /// <summary>
        /// Gets the <see cref="RsTagEditorList"/> control found within the controls template
        /// applied to this control.
        /// </summary>
        private RsTagEditorList TagEditorList
        {
            get { return GetTemplateChild("DropDownList") as RsTagEditorList; }
        }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Sets the keyboard focus on the textbox for this tag editor.
        /// </summary>
        internal void FocusEntryTextBox()
        {
            _textbox?.Focus();
        }

        /// <summary>
        /// Called when the property of a content control has changed.
        /// </summary>
        /// <param name="e">
        /// The event data for the System.Windows.FrameworkElement.IsKeyboardFocusWithinChanged
        /// event.
        /// </param>
        protected override void OnIsKeyboardFocusWithinChanged(
            DependencyPropertyChangedEventArgs e)
        {
            // When focus leaves the whole editor, the typed text is committed without refocusing
            // the text box. Refocusing would pull focus straight back.
            if (this.CommitOnFocusLost && !(bool)e.NewValue)
            {
                this.Commit(null, false);
            }
        }

        /// <summary>
        /// Raises the System.Windows.UIElement.KeyDown routed event when a key is pressed
        /// while focus is on this control.
        /// </summary>
        /// <param name="e">The event data that is passed to event subscribers.</param>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            this.KeyDownHandler(e);
        }

        /// <summary>
        /// Raises the System.Windows.Controls.Control.PreviewMouseDownEvent routed event.
        /// </summary>
        /// <param name="e">Event data for the event.</param>
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            if (_textbox == null)
            {
                return;
            }

            // Any left press inside the editor sends keyboard focus to the first focusable element
            // from the text box.
            _textbox.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));

            // Clicks on scroll viewer background are consumed after focus has moved into the text
            // box.
            if (e.OriginalSource is ScrollViewer)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Raises the System.Windows.UIElement.PreviewKeyDown routed event before the
        /// System.Windows.UIElement.KeyDown event occurs.
        /// </summary>
        /// <param name="e">The event data that is passed to event subscribers.</param>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Back:
                case Key.Left:
                case Key.Delete:
                    if (!(e.OriginalSource is TextBox))
                    {
                        break;
                    }

                    this.FocusLastTag(e);
                    break;
                case Key.Up:
                case Key.Down:
                    // Up and Down are handled in preview so the text box cannot use them first for
                    // caret movement.
                    this.KeyDownHandler(e);
                    break;
            }
        }

        /// <summary>
        /// Focuses the last inserted tag when the keyboard action has occurred on the
        /// text origin.
        /// </summary>
        /// <param name="e">The event data that is passed to event subscribers.</param>
        private void FocusLastTag(KeyEventArgs e)
        {
            TextBox textBox = e.OriginalSource as TextBox;
            // Back, Left and Delete only jump to a tag when the text box is empty, so normal caret
            // editing is untouched.
            if (textBox?.Text == null || textBox.Text.Length > 0)
            {
                return;
            }

            // The presenter's items are the tags container plus the text box. A count of one or
            // less means there is no tag to focus, and the key is swallowed anyway.
            if (_shownItemsContainer.Items.Count <= 1)
            {
                e.Handled = true;
                return;
            }

            // Index Count-2 is the item before the trailing text box. For example, with a tags
            // container and a text box (Count 2), index 0 is the first presenter item.
            if (_shownItemsContainer.ItemContainerGenerator.ContainerFromIndex(
                _shownItemsContainer.Items.Count - 2) is FrameworkElement container)
            {
                container.Focus();
            }
            e.Handled = true;
        }

        /// <summary>
        /// Called to notify this object that the item at the given index has become hightlighted.
        /// </summary>
        /// <param name="item">The index of the highlighted item.</param>
        internal void NotifyItemEnter(RsTagEditorListItem item)
        {
            // Hover only moves the highlight while the editor itself holds capture with the list
            // open. Focus goes back to the text box in any case so typing continues.
            if (this.IsDropDownOpen && Mouse.Captured == this)
            {
                this.HighlightedContainer = item;
            }
            _textbox.Focus();
        }

        /// <summary>
        /// Called to notify thsi object that the item at the given index has had the mouse up
        /// event relayed to it.
        /// </summary>
        /// <param name="item">The index of the item that has been relayed.</param>
        internal void NotifyItemMouseUp(RsTagEditorListItem item)
        {
            if (item != null)
            {
                this.Commit(item);
            }
            this.Close();
        }

        /// <summary>
        /// Invoked to coerce the <see cref="IsDropDownOpen" /> property.
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="value">The value.</param>
        private static object CoerceIsDropDownOpen(DependencyObject d, object value)
        {
            if ((bool)value)
            {
                var tagEditor = (RsTagEditor)d;
                // Read-only mode never lets the drop-down open; any true value is coerced to false
                // here.
                if (tagEditor.IsReadOnly)
                {
                    return false;
                }

                // An open requested before load is refused for now and retried from OpenOnLoad.
                // Each refused request adds another Loaded handler, so several early requests
                // queue several deferred coerces.
                if (!tagEditor.IsLoaded)
                {
                    tagEditor.Loaded += tagEditor.OpenOnLoad;
                    return false;
                }
            }

            return value;
        }

        /// <summary>
        /// Creates internal disconnected item references as defined by the framework used for
        /// quicker detection of disconnected item values.
        /// </summary>
        /// <returns>
        /// The disconnected item reference as defined by the framework.
        /// </returns>
        private static object CreateDisconnectedItemReference()
        {
            // Reads the framework's non-public sentinel that stands for a container whose item was
            // removed. If the field does not exist, the result is null and the DisconnectedItem
            // comparison in TextBoxTextChanged only screens out null data contexts.
            Type bindingExpressionBaseType = typeof(BindingExpressionBase);
            BindingFlags flags = BindingFlags.Static | BindingFlags.NonPublic;
            FieldInfo disconnectItemField =
                bindingExpressionBaseType.GetField("DisconnectedItem", flags);

            if (disconnectItemField == null)
            {
                return null;
            }

            return disconnectItemField.GetValue(null);
        }

        /// <summary>
        /// Called whenever the context menu from a child closing.
        /// </summary>
        /// <param name="sender">The sender of the routed event.</param>
        /// <param name="e">The event data for the routed event.</param>
        private static void OnContextMenuClose(object sender, ContextMenuEventArgs e)
        {
            ((RsTagEditor)sender).IsContextMenuOpen = false;
        }

        /// <summary>
        /// Called whenever the context menu from a child is shown.
        /// </summary>
        /// <param name="sender">The sender of the routed event.</param>
        /// <param name="e">The event data for the routed event.</param>
        private static void OnContextMenuOpen(object sender, ContextMenuEventArgs e)
        {
            ((RsTagEditor)sender).IsContextMenuOpen = true;
        }

        /// <summary>
        /// Called when the is drop down open dependency property has changed.
        /// </summary>
        /// <param name="s">
        /// The object on which the dependency property has been changed.
        /// </param>
        /// <param name="e">
        /// The event data for the value changed event.
        /// </param>
        private static void OnIsDropDownOpenChanged(object s, DependencyPropertyChangedEventArgs e)
        {
            RsTagEditor tagEditor = s as RsTagEditor;
            if (tagEditor == null)
            {
                return;
            }

            if ((bool)e.NewValue)
            {
                // SubTree capture lets descendants such as list items still get mouse input, while
                // clicks outside come back to the editor so the drop-down can close.
                Mouse.Capture(tagEditor, CaptureMode.SubTree);
            }
            else
            {
                // During an Escape close, focus and capture are left alone; _closedDueToEscape is
                // only true for the span of that synchronous close.
                if (!tagEditor._closedDueToEscape && tagEditor.IsKeyboardFocusWithin)
                {
                    tagEditor.Focus();
                }

                tagEditor.HighlightedContainer = null;

                if (!tagEditor._closedDueToEscape && Mouse.Captured == tagEditor)
                {
                    Mouse.Capture(null);
                }
            }

            tagEditor.CoerceValue(ToolTipService.IsEnabledProperty);
        }

        /// <summary>
        /// Called when the is read only dependency property is changed.
        /// </summary>
        /// <param name="s">
        /// The object on which the dependency property has been changed.
        /// </param>
        /// <param name="e">
        /// The event data for the value changed event.
        /// </param>
        private static void OnIsReadOnlyChanged(object s, DependencyPropertyChangedEventArgs e)
        {
            RsTagEditor tagEditor = s as RsTagEditor;
            if (tagEditor == null)
            {
                return;
            }

            // Read-only mode collapses the entry box, so only the existing tags show.
            if ((bool)e.NewValue)
            {
                if (tagEditor._textbox != null)
                {
                    tagEditor._textbox.IsReadOnly = true;
                    tagEditor._textbox.Visibility = Visibility.Collapsed;
                }
            }
            else if (tagEditor._textbox != null)
            {
                tagEditor._textbox.IsReadOnly = false;
                tagEditor._textbox.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Called when the mouse capture for this instance has been lost.
        /// </summary>
        /// <param name="sender">The sender of the routed event.</param>
        /// <param name="e">The event data for the routed event.</param>
        private static void OnLostMouseCapture(object sender, MouseEventArgs e)
        {
            RsTagEditor tagEditor = (RsTagEditor)sender;

            if (Mouse.Captured != tagEditor)
            {
                // Capture left the editor itself. The drop-down closes unless capture moved to one
                // of its own descendants.
                if (e.OriginalSource == tagEditor)
                {
                    if (Mouse.Captured == null)
                    {
                        tagEditor.Close();
                    }
                    else if (!tagEditor.HasDescendant(Mouse.Captured as DependencyObject))
                    {
                        tagEditor.Close();
                    }
                }
                else if (tagEditor.HasDescendant(e.OriginalSource as DependencyObject))
                {
                    // The name is inverted: this is true when no Win32 window holds capture.
                    // Capture is only taken back when neither WPF nor Win32 capture is held by
                    // anything, so child controls that captured the mouse themselves keep it.
                    bool win32Capture = User32.GetCapture() == IntPtr.Zero;
                    if (tagEditor.IsDropDownOpen && Mouse.Captured == null && win32Capture)
                    {
                        Mouse.Capture(tagEditor, CaptureMode.SubTree);
                        e.Handled = true;
                    }
                }
                else
                {
                    // Capture was lost by an element outside the editor's tree, so the drop-down
                    // closes.
                    tagEditor.Close();
                }
            }
        }

        /// <summary>
        /// Handles the mouse button down event whilst this control is the mouse target.
        /// </summary>
        /// <param name="sender">The sender of the routed event.</param>
        /// <param name="e">The event data for the routed event.</param>
        private static void OnMouseButtonDown(object sender, MouseButtonEventArgs e)
        {
            RsTagEditor tagEditor = (RsTagEditor)sender;
            // A right-click that opened a context menu must not steal focus from that menu.
            if (!tagEditor.IsContextMenuOpen && !tagEditor.IsKeyboardFocusWithin)
            {
                tagEditor.Focus();
            }

            if (Mouse.Captured == tagEditor)
            {
                tagEditor.HighlightedContainer = null;
                // A click reaching the editor itself while it holds capture came from outside, so
                // the list closes.
                if (e.OriginalSource == tagEditor)
                {
                    tagEditor.Close();
                }
            }
        }

        /// <summary>
        /// Handles the mouse wheel event when this control has the mouse captured.
        /// </summary>
        /// <param name="s">The object where the event handler is attached.</param>
        /// <param name="e">The event data for the routed event.</param>
        private static void OnMouseWheel(object s, MouseWheelEventArgs e)
        {
            RsTagEditor tagEditor = s as RsTagEditor;
            if (tagEditor == null)
            {
                return;
            }

            if (tagEditor.IsDropDownOpen)
            {
                // The wheel is swallowed while the list is open so it does not scroll parent
                // containers.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Called when the items source collection has changed.
        /// </summary>
        /// <param name="s">The object that has the collection change.</param>
        /// <param name="e">The event data for the change.</param>
        private static void OnSourceCollectionChanged(
            DependencyObject s, DependencyPropertyChangedEventArgs e)
        {
            RsTagEditor tagEditor = (RsTagEditor)s;
            if (e.Property == RsTagEditor.ShownTagsSourceProperty)
            {
                TagEditorCompositeCollection collection =
                    new TagEditorCompositeCollection(
                        new TagContainer(tagEditor.ShownTagsSource));
                // The entry text box is recreated with every new ShownTagsSource. Handlers move
                // from the old box to the new one, so only the current box drives filtering.
                tagEditor.SetTextBox(collection.TextBox);

                tagEditor.SetValue(
                    RsTagEditor.PresenterItemsSourcePropertyKey, collection);
            }
            else if (e.Property == RsTagEditor.ItemsSourceProperty)
            {
                if (e.NewValue != null)
                {
                    // The source is wrapped before the view is built, so the filter runs on the
                    // wrapper's items. The filter reads the text box live and only takes effect on
                    // Refresh.
                    var convertedValue =
                        new CollectionConverter<object, object>(
                            e.NewValue as IEnumerable, item => item);
                    tagEditor.FilteredItemsSource = new ListCollectionView(convertedValue)
                    {
                        Filter = tagEditor.FilterItemList
                    };
                }
                else
                {
                    tagEditor.FilteredItemsSource = null;
                }
            }

            // Any change of either source clears pending text and closes the list, so a filter
            // typed against old data is dropped.
            if (tagEditor._textbox != null)
            {
                tagEditor._textbox.Clear();
            }

            tagEditor.Close();
        }

        /// <summary>
        /// Closes the drop down.
        /// </summary>
        private void Close()
        {
            if (this.IsDropDownOpen)
            {
                this.SetCurrentValue(ComboBox.IsDropDownOpenProperty, false);
            }
        }

        /// <summary>
        /// Commits the current textbox value as a new tag.
        /// </summary>
        /// <param name="container">
        /// The optional item to commit. If this parameter is null the value is determined from
        /// the existing value of the text property.
        /// </param>
        /// <param name="focusTextBox">
        /// A value indicating whether the text box should be focused after commital.
        /// </param>
        private void Commit(DependencyObject container, bool focusTextBox = true)
        {
            FrameworkElement element = container as FrameworkElement;
            // A container counts only if it is a loaded element with data. Otherwise the typed
            // text is used: an existing item is matched by case-insensitive ToString equality, and
            // only when nothing matches is a new tag created.
            if (element == null || element.DataContext == null || !element.IsLoaded)
            {
                if (!string.IsNullOrWhiteSpace(_textbox.Text))
                {
                    StringComparison comparison = StringComparison.OrdinalIgnoreCase;
                    // A null ItemsSource is treated as empty, so the typed text creates a new tag.
                    foreach (object item in this.ItemsSource ?? Enumerable.Empty<object>())
                    {
                        // The untrimmed text is compared, but a created tag gets the trimmed text.
                        // For example, " Car" with an existing "Car" does not match here and
                        // creates "Car" anyway.
                        if (String.Equals(item.ToString(), _textbox.Text, comparison))
                        {
                            // The matched item instance from ItemsSource is passed, not the typed
                            // text.
                            RsTagEditor.ExecuteCommand(this.TagAddedCommand, item, this);
                            _textbox.Clear();
                            if (focusTextBox)
                            {
                                _textbox.Focus();
                            }
                            return;
                        }
                    }

                    // Whitespace-only text creates nothing but still falls through to clear the
                    // box.
                    RsTagEditor.ExecuteCommand(this.TagCreatedCommand, _textbox.Text.Trim(), this);
                }
            }
            else
            {
                RsTagEditor.ExecuteCommand(this.TagAddedCommand, element.DataContext, this);
            }

            // The text box is cleared after every commit path, even when the command could not
            // execute.
            _textbox.Clear();
            if (focusTextBox)
            {
                _textbox.Focus();
            }
        }

        /// <summary>
        /// Runs the specified command if possible.
        /// </summary>
        /// <param name="command">The command to run.</param>
        /// <param name="parameter">The parameter to use for check/run.</param>
        /// <param name="target">The target control to use for run.</param>
        /// <returns>
        /// True if the command was executed; false otherwise.
        /// </returns>
        internal static bool ExecuteCommand(ICommand command, object parameter, IInputElement target)
        {
            var handled = false;
            // A routed command is checked and run against the target element. A plain ICommand
            // ignores the target. A null command is not run.
            var routed = command as RoutedCommand;
            if (routed != null)
            {
                if (routed.CanExecute(parameter, target))
                {
                    routed.Execute(parameter, target);
                    handled = true;
                }
            }
            else if (command != null && command.CanExecute(parameter))
            {
                command.Execute(parameter);
                handled = true;
            }

            return handled;
        }
        /// <summary>
        /// Determines whether the item in the specified collection view passes the filter.
        /// </summary>
        /// <param name="item">The item to check.</param>
        /// <returns>
        /// True if the item determines to pass the filter; otherwise, false.
        /// </returns>
        private bool FilterItemList(object item)
        {
            // Empty or whitespace-only text shows every item.
            if (_textbox == null || String.IsNullOrWhiteSpace(_textbox.Text))
            {
                return true;
            }

            StringComparison comparison = StringComparison.OrdinalIgnoreCase;
            // Case-insensitive substring match on ToString. For example, typing "ar" keeps "Car"
            // and "Bar" but drops "Bus".
            return (item.ToString().IndexOf(_textbox.Text, comparison) >= 0);
        }

        /// <summary>
        /// Handles the key down event of this control.
        /// </summary>
        /// <param name="e">The event arguments for the event being handled.</param>
        private void KeyDownHandler(KeyEventArgs e)
        {
            bool handled = false;
            var key = e.Key;

            if (key == Key.System)
            {
                key = e.SystemKey;
            }

            switch (key)
            {
                case Key.Escape:
                    if (this.IsDropDownOpen)
                    {
                        // The flag is set only for the duration of the synchronous close. This
                        // lets OnIsDropDownOpenChanged skip refocusing and releasing capture.
                        _closedDueToEscape = true;
                        this.OnKeyboardCloseDropDown(false);
                        _closedDueToEscape = false;
                        handled = true;
                    }

                    break;
                // Tab commits the typed text but does not mark the key handled, so focus still
                // moves on.
                case Key.Tab:
                    this.Commit(null);
                    break;
                case Key.Return:
                    if (this.IsDropDownOpen)
                    {
                        // With the list open, Enter commits the highlighted container, or the
                        // typed text if nothing is highlighted. With the list closed, it commits
                        // only the text.
                        this.OnKeyboardCloseDropDown(true);
                        handled = true;
                    }
                    else
                    {
                        this.Commit(null);
                    }

                    break;

                case Key.Up:
                    if (IsDropDownOpen)
                    {
                        Panel panel = ChildItemsPanel;
                        if (panel != null)
                        {
                            // Navigation only runs when the panel is in a live window (not
                            // disposed) and under its root visual. A closed or detached popup
                            // would otherwise get navigation calls on stale visuals.
                            if (PresentationSource.FromDependencyObject(panel) is HwndSource hwndSource &&
                                !hwndSource.IsDisposed && hwndSource.RootVisual != null &&
                                hwndSource.RootVisual.IsAncestorOf(panel))
                            {
                                this.NavigateByLine(FocusNavigationDirection.Up);
                                // Up/Down set e.Handled directly rather than through the local
                                // flag.
                                e.Handled = true;
                            }
                        }
                    }

                    break;

                case Key.Down:
                    if (IsDropDownOpen)
                    {
                        Panel panel = ChildItemsPanel;
                        if (panel != null)
                        {
                            if (PresentationSource.FromDependencyObject(panel) is HwndSource hwndSource &&
                                !hwndSource.IsDisposed && hwndSource.RootVisual != null &&
                                hwndSource.RootVisual.IsAncestorOf(panel))
                            {
                                this.NavigateByLine(FocusNavigationDirection.Down);
                                e.Handled = true;
                            }
                        }
                    }

                    break;
                default:
                    handled = false;
                    break;
            }

            if (handled)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Highlights the next line of items.
        /// </summary>
        /// <param name="direction">
        /// The navigation direction.
        /// </param>
        private void NavigateByLine(FocusNavigationDirection direction)
        {
            if (this.TagEditorList != null)
            {
                // We need to try and find the NavigateByLine method as it's private
                if (!_validReflectionValues)
                {
                    // NavigateByLine is non-public on the list's type, so it is found by name and
                    // by a parameter count of four. If no match is found, _validReflectionValues
                    // stays false, the search repeats on every key press and arrow navigation does
                    // nothing.
                    foreach (MethodInfo method in this.TagEditorList.GetType().GetMethods(
                        BindingFlags.Instance | BindingFlags.NonPublic))
                    {
                        if (method.Name == "NavigateByLine")
                        {
                            ParameterInfo[] parameters = method.GetParameters();
                            if (parameters.Length == 4)
                            {
                                _validReflectionValues = true;
                                _itemNavigateArgsType = parameters[3].ParameterType;
                                _navigateByLine = method;
                                break;
                            }
                        }
                    }
                }

                if (_validReflectionValues)
                {
                    // The fourth argument's type is taken from the method's own signature and
                    // built from the keyboard device and modifiers. This ties the call to that
                    // exact constructor shape.
                    object[] filterParameters = new object[] { Keyboard.PrimaryDevice, Keyboard.Modifiers };
                    FrameworkElement child = this.HighlightedContainer;
                    // Argument order follows the reflected signature. The second slot is the start
                    // element, and an unloaded highlighted container is passed as null so
                    // navigation starts without an anchor.
                    object[] parameters = new object[]
                    {
                        null,
                        child != null && child.IsLoaded ? child : null,
                        direction,
                        Activator.CreateInstance(_itemNavigateArgsType, filterParameters)
                    };

                    _navigateByLine.Invoke(this.TagEditorList, parameters);
                }
            }
        }

        /// <summary>
        /// Closes the drop-down portion when the forcus is on the drop-down and the selection
        /// needs to be committede/
        /// </summary>
        /// <param name="commitSelection">
        /// Specifies whether to commit the current selection.
        /// </param>
        private void OnKeyboardCloseDropDown(bool commitSelection)
        {
            if (commitSelection)
            {
                this.Commit(this.HighlightedContainer);
            }

            this.Close();
        }

        /// <summary>
        /// A routed event sent after a mouse button was pressed down on this element or a
        /// descendant element, without passing through this element and descendants, because
        /// this element currently captures the mouse.
        /// </summary>
        /// <param name="sender">The sender of the routed event.</param>
        /// <param name="e">The event data for the routed event.</param>
        private void OnMouseDownOutsideCapturedElement(object sender, MouseButtonEventArgs e)
        {
            // OriginalSource equal to the editor while it holds capture means the click fell
            // outside its subtree.
            if (Mouse.Captured == this && e.OriginalSource == this)
            {
                if (this.IsDropDownOpen)
                {
                    this.Close();
                }
                else
                {
                    if (this.IsKeyboardFocusWithin)
                    {
                        this.Focus();
                    }

                    this.HighlightedContainer = null;

                    if (Mouse.Captured == this)
                    {
                        Mouse.Capture(null);
                    }
                }
            }
        }

        /// <summary>
        /// Invoked whenever application code or internal processes (such as a rebuilding
        /// layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate" />.
        /// In simplest terms, this means the method is called just before a UI element
        /// displays in an application. Override this method to influence the default
        /// post-template logic of a class.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // If the part is not a ListBox, this stays null and FocusLastTag will throw on its
            // first use.
            _shownItemsContainer = this.GetTemplateChild("PART_ShownTagPresenter") as ListBox;
        }

        /// <summary>
        /// Opens the <see cref="RsTagEditor"/> drop down areaa.
        /// </summary>
        private void Open()
        {
            if (!this.IsDropDownOpen)
            {
                this.SetCurrentValue(ComboBox.IsDropDownOpenProperty, true);
            }
        }

        /// <summary>
        /// Handles the loaded event of this <see cref="RsTagEditor"/> instance when a open
        /// was requested before the load.
        /// </summary>
        /// <param name="sender">The sender of the routed event.</param>
        /// <param name="e">The event data for the routed event.</param>
        private void OpenOnLoad(object sender, RoutedEventArgs e)
        {
            // Deferred to Input priority so the coerce runs after loading finishes;
            // CoerceIsDropDownOpen only returns the requested value once IsLoaded is true. The
            // handler stays attached to Loaded, so a later load re-runs this coerce.
            this.Dispatcher.BeginInvoke(
                DispatcherPriority.Input,
                new DispatcherOperationCallback(param =>
                {
                    this.CoerceValue(ComboBox.IsDropDownOpenProperty);
                    return null;
                }),
                null);
        }

        /// <summary>
        /// Sets the value of the internal textbox value used for tag entry.
        /// </summary>
        /// <param name="textbox">The new value for the textbox.</param>
        private void SetTextBox(TextBox textbox)
        {
            if (_textbox != null)
            {
                _textbox.TextChanged -= TextBoxTextChanged;
                _textbox.GotKeyboardFocus -= TextBoxGotKeyboardFocus;
                _textbox.LostKeyboardFocus -= TextBoxLostKeyboardFocus;
            }

            _textbox = textbox;

            if (_textbox != null)
            {
                // Prevents overriding the style through the Style property of the object
                // using a combination of BasedOn and loading the style myself.
                Style style = (Style)this.FindResource(typeof(TextBox));
                // A new Style based on the resource is assigned, so the default TextBox style
                // applies while the box still has its own Style instance.
                _textbox.Style = new Style(typeof(TextBox), style);
                _textbox.SetBinding(
                    BackgroundProperty,
                    new Binding("Background") { Source = this });

                _textbox.TextChanged += TextBoxTextChanged;
                _textbox.GotKeyboardFocus += TextBoxGotKeyboardFocus;
                _textbox.LostKeyboardFocus += TextBoxLostKeyboardFocus;
                // Read-only state is copied here because OnIsReadOnlyChanged only reaches a text
                // box that already exists.
                if (this.IsReadOnly)
                {
                    _textbox.IsReadOnly = true;
                    _textbox.Visibility = Visibility.Collapsed;
                }
                else
                {
                    _textbox.IsReadOnly = false;
                    _textbox.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Handles the <see cref="E:KeyboardFocusChanged" /> routed event whenever this
        /// instance has a new focus target so that we can unselect all items currently
        /// selected in the list of tags.
        /// </summary>
        /// <param name="sender">The sender of the routed event.</param>
        /// <param name="e">The event data for the routed event.</param>
        private void TextBoxGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            ListBox shownTags = this.GetTemplateChild("PART_ShownTagPresenter") as ListBox;
            if (shownTags != null)
            {
                shownTags.UnselectAll();
            }
        }

        /// <summary>
        /// Handles the <see cref="E:KeyboardFocusChanged" /> routed event whenever this
        /// instance's text box gets lost of focus. So that we can close it.
        /// </summary>
        /// <param name="sender">The sender of the routed event.</param>
        /// <param name="e">The event data for the routed event.</param>
        private void TextBoxLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Moving focus into a drop-down item is part of picking, so the text and the open list
            // are kept for the click to commit.
            if (!(e.NewFocus is RsTagEditorListItem))
            {
                // Without CommitOnFocusLost, pending text is thrown away when focus leaves the
                // text box.
                if (!this.CommitOnFocusLost)
                {
                    _textbox.Clear();
                }

                this.Close();
            }
        }

        /// <summary>
        /// Handles the <see cref="E:TextChanged" /> event.
        /// </summary>
        /// <param name="sender">The sender of the routed event.</param>
        /// <param name="e">The event data for the routed event.</param>
        private void TextBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            this.InvalidateArrange();

            // Process filter
            ICollectionView view = this.FilteredItemsSource;
            if (view != null)
            {
                // The view is refreshed first so the checks below see the newly filtered set.
                view.Refresh();

                object prevItem = this.HighlightedItem;
                object newItem = null;

                // The previous highlight is kept if it still passes the filter; otherwise the
                // first visible item is highlighted.
                if (view.Contains(prevItem))
                {
                    newItem = prevItem;
                }
                else if (((CollectionView)view).Count > 0)
                {
                    var enumerator = view.GetEnumerator();
                    enumerator.MoveNext();
                    newItem = enumerator.Current;
                }

                // This clears the highlight before the new one is set. The HighlightedContainer
                // setter resets HighlightedItem to null, so the item is assigned again afterwards.
                this.HighlightedContainer = null;

                if (newItem != null)
                {
                    this.HighlightedItem = newItem;
                    FrameworkElement container =
                        TagEditorList.ItemContainerGenerator.ContainerFromItem(newItem)
                            as FrameworkElement;
                    // Virtualised or recycled containers can hold the disconnected sentinel as
                    // their DataContext. Highlighting such a container would mark an item that is
                    // no longer in the list.
                    if (container != null && container.DataContext != DisconnectedItem)
                    {
                        this.HighlightedContainer = container as RsTagEditorListItem;
                    }
                }
            }

            var popup = this.GetTemplateChild("PART_Popup") as Popup;
            var textbox = sender as TextBox;
            if (popup != null && textbox != null)
            {
                Point point = new Point(0, _textbox.ActualHeight);
                // The popup sits 5 units below the text box's bottom edge and is capped at 5 units
                // above the editor's bottom. For example, with a text box bottom at 40 in an
                // editor 30 high, the offset becomes 25.
                double y = textbox.TranslatePoint(point, this).Y + 5;
                y = Math.Min(y, this.ActualHeight - 5);
                popup.VerticalOffset = y;
            }

            // Any typed character opens the list. Emptying the box closes it and drops the
            // highlight.
            if (_textbox.Text.Length >= 1)
            {
                this.Open();
            }
            else
            {
                this.Close();
                _textbox.MoveFocus(
                    new TraversalRequest(FocusNavigationDirection.First));
                this.HighlightedContainer = null;
            }
        }
        #endregion Methods

        #region Inner-Classes
        /// <summary>
        /// Represents a style selector that picks a style for the shown tags container
        /// items.
        /// </summary>
        private class PresenterStyleSelector : StyleSelector
        {
            /// <summary>
            /// The tag editor whose tag container style settings are used.
            /// </summary>
            private RsTagEditor _tagEditor;

            /// <summary>
            /// Initializes a new instance of the <see cref="PresenterStyleSelector"/> class.
            /// </summary>
            /// <param name="tagEditor">The tag editor that owns the presenter.</param>
            public PresenterStyleSelector(RsTagEditor tagEditor)
            {
                _tagEditor = tagEditor;
            }

            /// <summary>
            /// Returns the style to apply to the specified item container.
            /// </summary>
            /// <param name="item">The data item.</param>
            /// <param name="container">The container of the data item.</param>
            /// <returns>The style to apply to the container.</returns>
            public override Style SelectStyle(
                object item,
                DependencyObject container)
            {
                if (container is RsTag)
                {
                    Style style = _tagEditor.ShownTagContainerStyle;
                    StyleSelector selector = _tagEditor.ShownTagContainerStyleSelector;

                    // An explicit container style wins over the selector, and both apply only to
                    // RsTag containers.
                    if (style != null)
                    {
                        return style;
                    }

                    if (selector != null)
                    {
                        return selector.SelectStyle(item, container);
                    }
                }

                return base.SelectStyle(item, container);
            }
        }

        /// <summary>
        /// Represents a composite collection 
        /// </summary>
        private class TagEditorCompositeCollection : CompositeCollection
        {
            /// <summary>
            /// Private reference to the textbox that will be used for entry.
            /// </summary>
            private TextBox _textBox;

            /// <summary>
            /// Initializes a new instance of the <see cref="TagEditorCompositeCollection"/>
            /// class.
            /// </summary>
            /// <param name="tags">
            /// The collection representing the tags that have been selected.
            /// </param>
            public TagEditorCompositeCollection(TagContainer tags)
            {
                // The tags container is added first and the text box last, so the entry box always
                // follows the tags. FocusLastTag relies on this order.
                Add(tags);

                _textBox = new TextBox();
                _textBox.BorderBrush = Brushes.Transparent;
                _textBox.BorderThickness = new Thickness(0.0);
                _textBox.Width = Double.NaN;
                // With width left automatic, a minimum width keeps an empty box clickable.
                _textBox.MinWidth = 20.0;
                Add(_textBox);
            }

            /// <summary>
            /// Gets the textbox that will be used for tag entry.
            /// </summary>
            public TextBox TextBox
            {
                get { return _textBox; }
            }
        }

        /// <summary>
        /// Represents a collection that holds a collection of data objects that make up a
        /// tag group within the presenter items.
        /// </summary>
        private class TagContainer : CollectionContainer
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="TagContainer"/> class.
            /// </summary>
            /// <param name="source">
            /// The enumerable object that is used to create the container for this collection.
            /// </param>
            public TagContainer(IEnumerable source)
            {
                Collection = source;
            }
        }
        #endregion Inner-Classes
    }
} // LORVIVIO.Editor.Controls
