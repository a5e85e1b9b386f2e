using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using LORVIVIO.Editor;
using LORVIVIO.Editor.UI;
using LORVIVIO.Editor.UI.Data;
using LORVIVIO.Editor.UI.Docking.Controls.Primitives.Operators;
using LORVIVIO.Editor.UI.Docking.Layout;

namespace LORVIVIO.Editor.UI.Docking.Controls.Primitives
{
    /// <summary>
    /// Represents the element that manages the docking windows presentation.
    /// </summary>
    public abstract class RsDockingManager : FrameworkElement
    {
        #region Fields

        /// <summary>
        /// Identifies the ActiveView dependency property.
        /// </summary>
        public static readonly DependencyProperty ActiveViewProperty;

        /// <summary>
        /// Identifies the DocumentsSource dependency property.
        /// </summary>
        public static readonly DependencyProperty DocumentsSourceProperty;

        /// <summary>
        /// Identifies the DocumentTemplate dependency property.
        /// </summary>
        public static readonly DependencyProperty DocumentTemplateProperty;

        /// <summary>
        /// Identifies the DocumentTemplateSelector dependency property.
        /// </summary>
        public static readonly DependencyProperty DocumentTemplateSelectorProperty;

        /// <summary>
        /// Identifies the HideToolWindowIcons dependency property.
        /// </summary>
        public static readonly DependencyProperty HideToolWindowIconsProperty;

        /// <summary>
        /// Identifies the Layout dependency property.
        /// </summary>
        public static readonly DependencyProperty LayoutProperty;

        /// <summary>
        /// Identifies the ToolWindowsSource dependency property.
        /// </summary>
        public static readonly DependencyProperty ToolWindowsSourceProperty;

        /// <summary>
        /// Identifies the ToolWindowTemplate dependency property.
        /// </summary>
        public static readonly DependencyProperty ToolWindowTemplateProperty;

        /// <summary>
        /// Identifies the ToolWindowTemplateSelector dependency property.
        /// </summary>
        public static readonly DependencyProperty ToolWindowTemplateSelectorProperty;

        /// <summary>
        /// Identifies the InternalActiveView dependency property.
        /// </summary>
        internal static readonly DependencyProperty InternalActiveViewProperty;

        /// <summary>
        /// Each typed wrapper below is filled by the static constructor and backs the public
        /// DependencyProperty field of the same name, so the CLR accessors can read and write
        /// without casting.
        /// </summary>
        private static readonly DependencyProperty<RsDockingManager, object> _activeView;

        private static readonly DependencyProperty<RsDockingManager, IEnumerable>
            _documentsSource;

        private static readonly DependencyProperty<RsDockingManager, DocumentTemplate>
            _documentTemplate;

        private static readonly DependencyProperty<RsDockingManager, DocumentTemplateSelector>
            _documentTemplateSelector;

        private static readonly DependencyProperty<RsDockingManager, bool> _hideToolWindowIcons;

        private static readonly DependencyProperty<RsDockingManager, RsDockingView>
            _internalActiveView;

        private static readonly DependencyProperty<RsDockingManager, LayoutBase> _layout;

        private static readonly DependencyProperty<RsDockingManager, IEnumerable>
            _toolWindowsSource;

        private static readonly DependencyProperty<RsDockingManager, ToolWindowTemplate>
            _toolWindowTemplate;

        private static readonly
            DependencyProperty<RsDockingManager, ToolWindowTemplateSelector>
            _toolWindowTemplateSelector;

        /// <summary>
        /// Item controls in activation order; RemoveFromActivationHistory drops the entry for a
        /// view when that view is removed, partially closed or the manager closes.
        /// </summary>
        private readonly List<RsViewGroupItemControl> _activationHistory;
        private readonly ObservableCollection<UserLayout> _userLayouts;
        /// <summary>
        /// True only while ClearActiveView or OnClose focus the manager, so OnGotKeyboardFocus does
        /// not start a new activation from that focus change.
        /// </summary>
        private bool _clearingActiveView;
        /// <summary>
        /// Set once by OnClose; from then on StartScopedViewOperation and OnLayoutChanged throw
        /// InvalidOperationException.
        /// </summary>
        private bool _closed;
        /// <summary>
        /// Set when CoerceActiveView had to turn a requested item into null because no view existed
        /// for it yet; OnViewAdded and MeasureOverride then coerce again so the request can take
        /// effect later.
        /// </summary>
        private bool _coerceActiveViewOnViewAdded;
        private DockingItemsSourceCollection _documents;
        private ViewGenerator _generator;
        /// <summary>
        /// False means the visual tree must be rebuilt from Layout on the next MeasureOverride;
        /// OnLayoutChanged clears it and OnClose sets it so a closed manager never rebuilds.
        /// </summary>
        private bool _layoutBuilt;
        private int _layoutBuiltCount;
        private int _layoutChangedCount;
        /// <summary>
        /// The outermost operation scope while one is open, otherwise null; nested scopes and
        /// handlers check it to defer their work to its Dispose.
        /// </summary>
        private RootPerformViewOperationScope _rootScope;
        /// <summary>
        /// True while SynchronizeActiveView writes ActiveView, so coercion passes the value through
        /// and OnActiveViewChanged does not push it back to a view.
        /// </summary>
        private bool _synchronizingActiveViewFromInternal;
        /// <summary>
        /// True while a layout snapshot taken from the visual tree is written to Layout, so
        /// OnLayoutChanged does not schedule a rebuild from that same snapshot.
        /// </summary>
        private bool _synchronizingLayoutToView;
        private DockingItemsSourceCollection _toolWindows;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Registers each dependency property through its typed wrapper and publishes the resulting
        /// DependencyProperty; ActiveView gets both a change callback and a coercion callback.
        /// </summary>
        static RsDockingManager()
        {
            DependencyPropertyInitialiseExtensions.Initialise<RsDockingManager, object>(
                ref _activeView,
                nameof(ActiveView),
                new PropertyChangedDelegate<object>(OnActiveViewChanged),
                new PropertyCoerceDelegate<object>(CoerceActiveView));
            ActiveViewProperty = _activeView.Property;

            DependencyPropertyInitialiseExtensions.Initialise<RsDockingManager, IEnumerable>(
                ref _documentsSource,
                nameof(DocumentsSource),
                new PropertyChangedDelegate<IEnumerable>(OnDocumentsSourceChanged));
            DocumentsSourceProperty = _documentsSource.Property;

            DependencyPropertyInitialiseExtensions.Initialise<RsDockingManager, DocumentTemplate>(
                ref _documentTemplate,
                nameof(DocumentTemplate));
            DocumentTemplateProperty = _documentTemplate.Property;

            DependencyPropertyInitialiseExtensions
                .Initialise<RsDockingManager, DocumentTemplateSelector>(
                    ref _documentTemplateSelector,
                    nameof(DocumentTemplateSelector));
            DocumentTemplateSelectorProperty = _documentTemplateSelector.Property;

            // Registered as inheritable, so a value set on the manager or an ancestor flows down
            // to the tool windows inside it.
            DependencyPropertyInitialiseExtensions.Initialise<RsDockingManager, bool>(
                ref _hideToolWindowIcons,
                "HideToolWindowIcons",
                PropertyOptions.Inheritable);
            HideToolWindowIconsProperty = _hideToolWindowIcons.Property;

            DependencyPropertyInitialiseExtensions.Initialise<RsDockingManager, RsDockingView>(
                ref _internalActiveView,
                "InternalActiveView",
                new PropertyChangedDelegate<RsDockingView>(OnInternalActiveViewChanged));
            InternalActiveViewProperty = _internalActiveView.Property;

            DependencyPropertyInitialiseExtensions.Initialise<RsDockingManager, LayoutBase>(
                ref _layout,
                nameof(Layout),
                new PropertyChangedDelegate(OnLayoutChanged));
            LayoutProperty = _layout.Property;

            DependencyPropertyInitialiseExtensions.Initialise<RsDockingManager, IEnumerable>(
                ref _toolWindowsSource,
                nameof(ToolWindowsSource),
                new PropertyChangedDelegate<IEnumerable>(OnToolWindowsSourceChanged));
            ToolWindowsSourceProperty = _toolWindowsSource.Property;

            DependencyPropertyInitialiseExtensions
                .Initialise<RsDockingManager, ToolWindowTemplate>(
                    ref _toolWindowTemplate,
                    nameof(ToolWindowTemplate));
            ToolWindowTemplateProperty = _toolWindowTemplate.Property;

            DependencyPropertyInitialiseExtensions
                .Initialise<RsDockingManager, ToolWindowTemplateSelector>(
                    ref _toolWindowTemplateSelector,
                    nameof(ToolWindowTemplateSelector));
            ToolWindowTemplateSelectorProperty = _toolWindowTemplateSelector.Property;
        }

        /// <summary>
        /// Sets up the window manager, user layouts and routed event handlers; the handlers are
        /// added on the manager so events raised by descendant item, header and layout controls
        /// reach it.
        /// </summary>
        internal RsDockingManager()
        {
            // The manager itself counts as docked, which DockingProperties.GetIsDocked checks
            // elsewhere when deciding between docking and floating.
            DockingProperties.SetIsDocked(this, true);

            _activationHistory = new List<RsViewGroupItemControl>();
            // Floating windows report activation and closing here so the manager can route them
            // through its own operators.
            WindowManager = new DockingWindowManager(this);
            WindowManager.WindowActivated += OnFloatingWindowActivated;
            WindowManager.WindowClosing += OnFloatingWindowClosing;

            // The editable collection stays private; callers only see the read-only wrapper around
            // it.
            _userLayouts = new ObservableCollection<UserLayout>();
            UserLayouts = new ReadOnlyObservableCollection<UserLayout>(_userLayouts);

            // Tearing an item or a whole group header out of a group starts a drag, handled by
            // ViewGroupItemTornHandler and ViewGroupHeaderTornHandler.
            RsViewGroupItemControl.AddTornEventHandler(
                this,
                new UIEventHandler<RsViewGroupItemControl, ViewGroupItemTornEventArgs>(
                    ViewGroupItemTornHandler));
            RsViewGroupHeaderControl.AddTornEventHandler(
                this,
                new UIEventHandler<RsViewGroupHeaderControl, ViewGroupHeaderTornEventArgs>(
                    ViewGroupHeaderTornHandler));
            // All six layout-change events share one handler, which either records the change in
            // the open root scope or writes a new Layout snapshot at once.
            DockingEvents.AddLayoutResizeFinishedEventHandler(
                this,
                new UIEventHandler<UIElement, LayoutResizeFinishedEventArgs>(
                    LayoutValueChangedHandler));
            DockingEvents.AddLayoutOrientationChangedEventHandler(
                this,
                new UIEventHandler<UIElement, LayoutOrientationChangedEventArgs>(
                    LayoutValueChangedHandler));
            DockingEvents.AddLayoutSelectionChangedEventHandler(
                this,
                new UIEventHandler<UIElement, LayoutSelectionChangedEventArgs>(
                    LayoutValueChangedHandler));
            DockingEvents.AddLayoutHideTabChangedEventHandler(
                this,
                new UIEventHandler<UIElement, LayoutHideTabChangedEventArgs>(
                    LayoutValueChangedHandler));
            DockingEvents.AddLayoutVisibilityChangedEventHandler(
                this,
                new UIEventHandler<UIElement, LayoutVisibilityChangedEventArgs>(
                    LayoutValueChangedHandler));
            DockingEvents.AddLayoutItemsChangedEventHandler(
                this,
                new UIEventHandler<UIElement, LayoutItemsChangedEventArgs>(
                    LayoutValueChangedHandler));
            // Mouse-down, preview focus and context-menu opening on an item all activate that item
            // through the same operator.
            DockingEvents.AddItemMouseLeftDownEventHandler(
                this,
                new UIEventHandler<RsViewGroupItemControl, ItemMouseLeftDownEventArgs>(
                    ItemMouseLeftDownHandler));
            DockingEvents.AddItemPreviewGotFocusEventHandler(
                this,
                new UIEventHandler<RsViewGroupItemControl, ItemPreviewGotFocusEventArgs>(
                    ItemPreviewGotFocusHandler));
            DockingEvents.AddItemContextMenuOpeningEventHandler(
                this,
                new UIEventHandler<RsViewGroupItemControl, ItemContextMenuOpeningEventArgs>(
                    ItemContextMenuOpeningEventHandler));
            DockingEvents.AddViewContentFocusedEventHandler(
                this,
                new UIEventHandler<UIElement, ViewContentFocusedEventArgs>(
                    ViewContentFocusedHandler));

            // Created last, after the handlers are wired, and shared with the visual tree builder
            // in BuildLayout.
            Factory = new DockingViewFactory(this);
            this.Focusable = true;
        }
        #endregion

        #region Events
        /// <summary>
        /// Raised when the <see cref="RsDockingManager" /> is closed.
        /// </summary>
        public event EventHandler Closed;

        /// <summary>
        /// Raised when the <see cref="RsDockingManager" /> is closing.
        /// </summary>
        public event CancelEventHandler Closing;

        /// <summary>
        /// Occurs after views have been closed.
        /// </summary>
        public event EventHandler<DockingManagerPartialClosedEventArgs> PartialClosed;

        /// <summary>
        /// Occurs when views are being closed.
        /// </summary>
        public event EventHandler<DockingManagerPartialClosingEventArgs> PartialClosing;
        #endregion

        #region Properties
        /// <summary>
        /// Gets the resource key to the template for the <see cref="RsAutoHideControl"/>.
        /// </summary>
        public static ResourceKey AutoHideControlStyleKey
        {
            get { return DockingResourceKey.AutoHideControlStyleKey; }
        }

        /// <summary>
        /// Gets the resource key to the template for the <see cref="RsDockGroupControl"/>.
        /// </summary>
        public static ResourceKey DockGroupControlStyleKey
        {
            get { return DockingResourceKey.DockGroupControlStyleKey; }
        }

        /// <summary>
        /// Gets the resource key to the template for the content of the not found tool window.
        /// </summary>
        public static ResourceKey NotFoundToolWindowContentControlStyleKey
        {
            get { return DockingResourceKey.NotFoundToolWindowContentControlStyleKey; }
        }

        /// <summary>
        /// Gets the resource key to the template for the title of the not found tool window.
        /// </summary>
        public static ResourceKey NotFoundToolWindowTitleControlStyleKey
        {
            get { return DockingResourceKey.NotFoundToolWindowTitleControlStyleKey; }
        }

        /// <summary>
        /// Gets the currently active tool window if one exists.
        /// </summary>
        public object ActiveToolWindow { get; private set; }

        /// <summary>
        /// Gets the active document if there is one otherwise null.
        /// </summary>
        public object ActiveView
        {
            get { return _activeView.GetValue(this); }
            set { _activeView.SetValue(this, value); }
        }

        /// <summary>
        /// Gets the documents in the current docking manager.
        /// </summary>
        public DockingItemsSourceCollection Documents
        {
            // Created on first access together with the tool window collection and the generator,
            // so reading any of the three creates all that are still missing.
            get
            {
                if (_documents == null)
                {
                    CreateCollectionsAndGenerators();
                }

                return _documents;
            }
        }

        /// <summary>
        /// Gets or sets a reference to the object from which to generate the content of the
        /// documents.
        /// </summary>
        public IEnumerable DocumentsSource
        {
            get { return _documentsSource.GetValue(this); }
            set { _documentsSource.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the template to use when no data template has been specified.
        /// </summary>
        public DocumentTemplate DocumentTemplate
        {
            get { return _documentTemplate.GetValue(this); }
            set { _documentTemplate.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the item that chooses what document template to apply to the content.
        /// </summary>
        public DocumentTemplateSelector DocumentTemplateSelector
        {
            get { return _documentTemplateSelector.GetValue(this); }
            set { _documentTemplateSelector.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the layout that defines the visual layout of the docking manager.
        /// </summary>
        public LayoutBase Layout
        {
            get { return _layout.GetValue(this); }
            set { _layout.SetValue(this, value); }
        }

        /// <summary>
        /// Gets the tool windows in the current docking manager.
        /// </summary>
        public DockingItemsSourceCollection ToolWindows
        {
            get
            {
                if (_toolWindows == null)
                {
                    CreateCollectionsAndGenerators();
                }

                return _toolWindows;
            }
        }

        /// <summary>
        /// Gets or sets a reference to the object from which to generate the content of the tool
        /// windows.
        /// </summary>
        public IEnumerable ToolWindowsSource
        {
            get { return _toolWindowsSource.GetValue(this); }
            set { _toolWindowsSource.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the template to use when no data template has been specified.
        /// </summary>
        public ToolWindowTemplate ToolWindowTemplate
        {
            get { return _toolWindowTemplate.GetValue(this); }
            set { _toolWindowTemplate.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the class that chooses what document template to apply to the content.
        /// </summary>
        public ToolWindowTemplateSelector ToolWindowTemplateSelector
        {
            get { return _toolWindowTemplateSelector.GetValue(this); }
            set { _toolWindowTemplateSelector.SetValue(this, value); }
        }

        /// <summary>
        /// Gets the layouts that the user has saved.
        /// </summary>
        public ReadOnlyObservableCollection<UserLayout> UserLayouts { get; }

        /// <summary>
        /// Gets the generator instance that is used to generate views for content at the
        /// docking manager level.
        /// </summary>
        public ViewGenerator ViewGenerator
        {
            get
            {
                if (_generator == null)
                {
                    CreateCollectionsAndGenerators();
                }

                return _generator;
            }
        }

        /// <summary>
        /// Returns a copy, so callers can enumerate it while the manager edits the underlying list.
        /// </summary>
        internal RsViewGroupItemControl[] ActivationHistory
        {
            get { return _activationHistory.ToArray(); }
        }

        internal DockingViewFactory Factory { get; }

        internal RsDockingView InternalActiveView
        {
            get { return _internalActiveView.GetValue(this); }
        }

        internal RsAutoHideControl VisualChild { get; private set; }

        internal DockingWindowManager WindowManager { get; }

        /// <inheridoc/>
        protected override IEnumerator LogicalChildren
        {
            // The auto-hide control is the single logical child as well as the single visual
            // child, matching what SetVisualChild and RemoveCurrentChild add and remove.
            get
            {
                if (this.VisualChild != null)
                {
                    return new FixedSingleLogicalChildEnumerator(VisualChild);
                }

                return EmptyLogicalEnumerator.Instance;
            }
        }

        /// <inheridoc/>
        protected sealed override int VisualChildrenCount
        {
            // At most one visual child exists, so GetVisualChild only accepts index 0.
            get
            {
                if (VisualChild != null)
                {
                    return 1;
                }

                return 0;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Gets the value of the <see cref="HideToolWindowIconsProperty" /> attached property
        /// using the specified element.
        /// </summary>
        /// <param name="target">
        /// The object from which the attached property value is retrieved.
        /// </param>
        /// <returns>
        /// The value of the <see cref="HideToolWindowIconsProperty" /> attached property attached
        /// to the specified target.
        /// </returns>
        public static bool GetHideToolWindowIcons(DependencyObject target)
        {
            // Static accessors let the inheritable value be read or set on any element, not just
            // on a manager.
            return _hideToolWindowIcons.GetValue(target);
        }

        /// <summary>
        /// Sets the value of the <see cref="HideToolWindowIconsProperty" /> attached property
        /// using the specified element.
        /// </summary>
        /// <param name="target">
        /// The object on which the attached property value is set.
        /// </param>
        /// <param name="value">The new value of the attached property.</param>
        public static void SetHideToolWindowIcons(DependencyObject target, bool value)
        {
            _hideToolWindowIcons.SetValue(target, value);
        }

        /// <summary>
        /// Closes the <see cref="RsDockingManager" />.
        /// </summary>
        /// <returns>
        /// A value indicating whether the <see cref="RsDockingManager" /> was successfully closed.
        /// </returns>
        public bool Close()
        {
            // Close cannot run while another view operation scope is open, including a nested call
            // to Close from a Closing handler.
            if (_rootScope != null)
            {
                throw new InvalidOperationException();
            }

            // Closing handlers set Cancel on this shared instance; a cancelled close returns false
            // and leaves the layout as it was.
            CancelEventArgs args = new CancelEventArgs();
            try
            {
                // The close runs inside its own root scope, so view changes caused by handlers or
                // by OnClose are collected rather than processed one by one.
                using (_rootScope = new RootPerformViewOperationScope(this, null))
                {
                    Closing?.Invoke(this, args);
                    if (args.Cancel)
                    {
                        return false;
                    }

                    OnClose();
                    // Marks the scope so its Dispose clears the active view instead of resolving
                    // groups and rehooking views that no longer exist.
                    _rootScope.HasClosed = true;
                }

                // Raised only after the scope has been disposed and _rootScope is null again.
                Closed?.Invoke(this, EventArgs.Empty);
                return true;
            }
            catch
            {
                // If a handler or the teardown throws, the manager is still torn down before the
                // exception is rethrown; the check avoids a second OnClose when the first one
                // already completed.
                if (!_closed)
                {
                    OnClose();
                }

                throw;
            }
        }

        /// <summary>
        /// Docking is offered only for an item that is not currently docked.
        /// </summary>
        internal bool CanDock(RsViewGroupItemControl item)
        {
            return !DockingProperties.GetIsDocked(item);
        }

        /// <summary>
        /// An item can float when its group shows more than one item, which splits it out; a lone
        /// visible item can float only while it is docked. Example: a floating group with one
        /// visible item gives VisibleItemCount 1 and IsDocked false, so the result is false.
        /// </summary>
        internal bool CanFloat(RsViewGroupItemControl item)
        {
            RsViewGroupControl group = RsViewGroupControl.GroupFromItem(item);
            if (group.VisibleItemCount > 1)
            {
                return true;
            }

            return DockingProperties.GetIsDocked(item);
        }

        /// <summary>
        /// Moves focus to the manager and clears the active view, deferring to the root scope when
        /// one is open.
        /// </summary>
        internal void ClearActiveView()
        {
            // Focusing the manager would normally trigger OnGotKeyboardFocus activation; the flag
            // suppresses it for this one call.
            if (InternalActiveView != null)
            {
                _clearingActiveView = true;
                this.Focus();
                _clearingActiveView = false;
            }

            // Inside a scope only the internal value is set; OnInternalActiveViewChanged then
            // records null as the view to activate when the scope is disposed.
            if (_rootScope != null)
            {
                _internalActiveView.SetValue(this, null);
                return;
            }

            // Outside a scope the clear operator runs immediately.
            ActivateViewOperator.Clear(this).Execute();
        }

        internal void Dock(RsViewGroupItemControl control)
        {
            using (ScopedViewOperator viewOperator = new ViewItemDockToBookmarkOperator(this, control))
            {
                viewOperator.Execute();
            }
        }

        internal void Float(RsViewGroupItemControl control)
        {
            using (ScopedViewOperator viewOperator = new ViewItemFloatToBookmarkOperator(this, control))
            {
                viewOperator.Execute();
            }
        }

        internal FrameworkElement GetContentContainerControl(RsDockingView view)
        {
            return _generator.GetContentContainerFromView(view);
        }

        internal FrameworkElement GetTitleContainerControl(RsDockingView view)
        {
            return _generator.GetTitleContentContainerFromView(view);
        }

        internal IDropArea[] GetVisibleDropAreas(RsViewGroupControl dragged)
        {
            ManagerDropAreaCreator creator = new ManagerDropAreaCreator(this, dragged);
            creator.Execute();
            return creator.Areas;
        }

        internal IDropArea[] GetVisibleDropAreas(
            RsDockingFloatingWindow window,
            RsViewGroupControl dragged)
        {
            ManagerDropAreaCreator creator = new ManagerDropAreaCreator(window, dragged);
            creator.Execute();
            return creator.Areas;
        }

        /// <summary>
        /// Every generated view becomes a logical child and has its change requests hooked, even
        /// before the first layout is built.
        /// </summary>
        internal void OnViewAdded(RsDockingView view)
        {
            AddLogicalChild(view);
            HookView(view);
            // Before the first build the new view is simply picked up by BuildLayout; afterwards
            // ViewAddedOperator places it into the existing tree.
            if (_layoutBuilt)
            {
                using (ScopedViewOperator viewOperator = new ViewAddedOperator(this, view))
                {
                    viewOperator.Execute();
                }

                // An ActiveView set earlier for an item with no view is retried now, since
                // coercion can succeed once this view exists.
                if (_coerceActiveViewOnViewAdded)
                {
                    this.CoerceValue(ActiveViewProperty);
                }
            }
        }

        /// <summary>
        /// Detaches each removed view from the logical tree, the activation history and its change
        /// handlers before ViewRemovedOperator updates the groups.
        /// </summary>
        internal void OnViewsRemoved(RsDockingView[] views)
        {
            foreach (RsDockingView view in views)
            {
                RemoveLogicalChild(view);
                RemoveFromActivationHistory(view);
                UnhookView(view);
            }

            using (ViewRemovedOperator removeOperator = new ViewRemovedOperator(this, views))
            {
                removeOperator.Execute();
            }
        }

        /// <summary>
        /// Asks handlers whether the given views may close, then detaches them and lets the
        /// generator close them; returns false if the PartialClosing event was cancelled, in which
        /// case nothing is changed.
        /// </summary>
        internal bool PartialClose(List<RsDockingView> views)
        {
            // The items are looked up by index, so toClose[i] is the item behind views[i] and both
            // events receive the same array.
            object[] toClose = new object[views.Count];
            for (int i = 0; i < views.Count; i++)
            {
                toClose[i] = _generator.GetItemFromView(views[i]);
            }

            DockingManagerPartialClosingEventArgs args =
                new DockingManagerPartialClosingEventArgs(toClose);
            PartialClosing?.Invoke(this, args);
            if (args.Cancel)
            {
                return false;
            }

            // The same detaching steps as OnViewsRemoved, plus clearing IsSelected and IsActive so
            // no closed view stays marked as current.
            foreach (RsDockingView view in views)
            {
                RemoveLogicalChild(view);
                RemoveFromActivationHistory(view);
                UnhookView(view);

                view.SetCurrentValue(RsDockingView.IsSelectedProperty, false);
                view.SetCurrentValue(RsDockingView.IsActiveProperty, false);
            }

            // The generator is told only after the views are detached, and PartialClosed is raised
            // last.
            _generator.PartialClose(views);
            PartialClosed?.Invoke(this, new DockingManagerPartialClosedEventArgs(toClose));
            return true;
        }

        /// <summary>
        /// The first caller gets the root scope that does the deferred work on Dispose; any call
        /// while that scope is open gets a scope whose Dispose does nothing.
        /// </summary>
        internal IDisposable StartScopedViewOperation(ViewOperator viewOperator)
        {
            if (_closed)
            {
                throw new InvalidOperationException();
            }

            if (_rootScope != null)
            {
                return new PerformViewOperationScope(this);
            }

            // The root scope is stored before it is returned, so anything reached during the
            // operation sees a non-null _rootScope.
            return _rootScope = new RootPerformViewOperationScope(this, viewOperator);
        }

        /// <inheridoc/>
        protected sealed override Size ArrangeOverride(Size finalSize)
        {
            // With no child the base arrangement is used; otherwise the child fills the whole
            // final size from the origin and its actual size is returned.
            if (VisualChild == null)
            {
                return base.ArrangeOverride(finalSize);
            }

            VisualChild.Arrange(new Rect(new Point(0.0, 0.0), finalSize));
            return new Size(VisualChild.ActualWidth, VisualChild.ActualHeight);
        }

        /// <inheridoc/>
        protected sealed override Visual GetVisualChild(int index)
        {
            // Index 0 is valid only while a child exists; every other case throws.
            if (index != 0 || VisualChild == null)
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }

            return VisualChild;
        }

        /// <inheridoc/>
        protected override Size MeasureOverride(Size availableSize)
        {
            // The visual tree is built lazily on the first measure after Layout changed, not in
            // the Layout change callback itself.
            if (!_layoutBuilt)
            {
                BuildLayout();
                _layoutBuilt = true;
                // After a rebuild, a pending ActiveView request is retried; otherwise an active
                // view that the new layout no longer contains is cleared.
                if (_coerceActiveViewOnViewAdded)
                {
                    this.CoerceValue(ActiveViewProperty);
                }
                else if (InternalActiveView != null &&
                    ViewOperator.FindView(this, InternalActiveView) == null)
                {
                    ClearActiveView();
                }
            }

            // Measure is passed straight to the auto-hide control, and its desired size becomes
            // the manager's.
            if (VisualChild == null)
            {
                return base.MeasureOverride(availableSize);
            }

            VisualChild.Measure(availableSize);
            return VisualChild.DesiredSize;
        }

        /// <inheridoc/>
        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            // Only focus landing on the manager itself, not on a descendant, and not caused by
            // ClearActiveView or OnClose, activates a view inside the manager.
            if (this == e.Source && !_clearingActiveView)
            {
                ActivateViewOperator.OnlyInManager(this).Execute();
            }
        }

        /// <summary>
        /// Static callbacks forward to the instance methods of the same name.
        /// </summary>
        private static object CoerceActiveView(DependencyObject source, object baseValue)
        {
            return ((RsDockingManager)source).CoerceActiveView(baseValue);
        }

        private static void OnActiveViewChanged(
            DependencyObject source,
            object oldValue,
            object newValue)
        {
            ((RsDockingManager)source).OnActiveViewChanged(newValue);
        }

        private static void OnDocumentsSourceChanged(
            DependencyObject d,
            IEnumerable oldValue,
            IEnumerable newValue)
        {
            RsDockingManager manager = (RsDockingManager)d;
            // A bound property or a non-null value is handed to the collection as its source, so a
            // binding that yields null still goes through SetItemsSource; only a local null clears
            // the source.
            if (DocumentsSourceProperty.IsDataBound(manager) || newValue != null)
            {
                manager.Documents.SetItemsSource(newValue);
            }
            else
            {
                manager.Documents.ClearItemsSource();
            }
        }

        private static void OnInternalActiveViewChanged(
            DependencyObject source,
            RsDockingView oldValue,
            RsDockingView newValue)
        {
            ((RsDockingManager)source).OnInternalActiveViewChanged(oldValue, newValue);
        }

        private static void OnLayoutChanged(DependencyObject source)
        {
            ((RsDockingManager)source).OnLayoutChanged();
        }

        private static void OnToolWindowsSourceChanged(
            DependencyObject d,
            IEnumerable oldValue,
            IEnumerable newValue)
        {
            RsDockingManager manager = (RsDockingManager)d;
            if (ToolWindowsSourceProperty.IsDataBound(manager) || newValue != null)
            {
                manager.ToolWindows.SetItemsSource(newValue);
            }
            else
            {
                manager.ToolWindows.ClearItemsSource();
            }
        }

        /// <summary>
        /// Rebuilds the visual tree from the current Layout: the main auto-hide control, then a
        /// fresh set of floating windows, then views that the layout did not place are reset.
        /// </summary>
        private void BuildLayout()
        {
            CreateCollectionsAndGenerators();
            // The old child is removed before anything is built so the manager never holds two
            // auto-hide controls.
            RemoveCurrentChild();
            LayoutBase layout = _layout.GetValue(this);
            RsAutoHideControl newVisualChild;

            DockingVisualTreeBuilder builder = new DockingVisualTreeBuilder(this, Factory);
            // With a layout, views are generated first so the builder can place them; with no
            // layout an empty auto-hide control is used.
            if (layout != null)
            {
                _generator.EnsureGeneration();
                LayoutBase cl = layout.Resolve();
                // Building runs inside a scope with no operator, so layout and activation events
                // raised while building are gathered and do not trigger snapshots or rebuilds of
                // their own.
                using (StartScopedViewOperation(null))
                {
                    newVisualChild = builder.BuildForDockingManager(cl.Root);

                    // Existing floating windows are closed and one new window is created for each
                    // floating layout in the resolved layout.
                    WindowManager.Close();
                    foreach (FloatingLayout floatLayout in cl.GetFloatingLayouts())
                    {
                        RsDockingFloatingWindow window = WindowManager.Create(floatLayout);
                        // Each floating window takes the manager's DataContext through a binding
                        // and merges the manager's resources, so templates inside it resolve as
                        // they do in the main window.
                        window.Bind(DataContextProperty, "DataContext", this);
                        window.Resources.MergedDictionaries.Add(this.Resources);
                        window.Content = builder.BuildForFloatingWindow(floatLayout.Root);
                        // The hidden state is refreshed before the visibility check, so only
                        // windows that end up visible are shown.
                        window.RefreshIsHiddenState();
                        if (window.Visibility == Visibility.Visible)
                        {
                            window.Show();
                        }
                    }
                }
            }
            else
            {
                newVisualChild = Factory.CreateAutoHideControl();
            }

            SetVisualChild(newVisualChild);
            // Generated views that the builder did not place are deselected and deactivated, and
            // such tool windows are marked hidden.
            foreach (RsDockingView view in _generator.AllGenerated)
            {
                if (!builder.Built.Contains(view))
                {
                    view.SetCurrentValue(RsDockingView.IsSelectedProperty, false);
                    view.SetCurrentValue(RsDockingView.IsActiveProperty, false);
                    if (view is RsToolWindow)
                    {
                        view.SetCurrentValue(RsToolWindow.IsHiddenProperty, true);
                    }
                }
            }

            // If the manager holds keyboard focus while rebuilding, the activation operator for
            // the manager and its floating windows is requested.
            if (this.IsKeyboardFocused)
            {
                ActivateViewOperator.InManagerOrFloatingWindows(this);
            }
        }

        /// <summary>
        /// Passes an item through only when it is null, when SynchronizeActiveView is writing it,
        /// or when the generator has a view for it; any other item is coerced to null and the
        /// request is remembered.
        /// </summary>
        private object CoerceActiveView(object baseValue)
        {
            _coerceActiveViewOnViewAdded = false;
            // Each coercion first clears the pending flag, so it stays set only while the last
            // requested item still has no view.
            if (_synchronizingActiveViewFromInternal || baseValue == null)
            {
                return baseValue;
            }

            if (_generator != null && _generator.GetViewFromItem(baseValue) != null)
            {
                return baseValue;
            }

            // Example: setting ActiveView to an item whose document is not generated yet gives
            // null here and sets the flag; when OnViewAdded later coerces again, the same item
            // finds its view and is returned.
            _coerceActiveViewOnViewAdded = true;
            return null;
        }

        /// <summary>
        /// Creates only the parts that are still null, so calling it from several getters and from
        /// BuildLayout is harmless.
        /// </summary>
        private void CreateCollectionsAndGenerators()
        {
            if (_documents == null)
            {
                _documents = new DocumentCollection(this);
            }

            if (_toolWindows == null)
            {
                _toolWindows = new ToolWindowCollection(this);
            }

            if (_generator == null)
            {
                _generator = new ViewGenerator(this);
            }
        }

        private CurrentLayout CreateLayout()
        {
            return DockingLayoutBuilder.Create(this);
        }

        /// <summary>
        /// Hooks the view's change requests so user-driven IsSelected, IsActive and IsHidden
        /// changes become view operators; the root scope unhooks and rehooks these around each
        /// operation.
        /// </summary>
        private void HookView(RsDockingView view)
        {
            view.IsSelectedChangeRequested += OnViewIsSelectedChangedRequested;
            view.IsActiveChangeRequested += OnViewIsActiveChangedRequested;
            if (view is RsToolWindow toolWindow)
            {
                toolWindow.IsHiddenChangeRequested += OnToolWindowIsHiddenChangedRequested;
            }
        }

        /// <summary>
        /// The three item handlers mark the event handled and activate the item that raised it
        /// through the same operator.
        /// </summary>
        private void ItemContextMenuOpeningEventHandler(
            RsViewGroupItemControl item,
            ItemContextMenuOpeningEventArgs args)
        {
            args.Handled = true;
            using (ScopedViewOperator viewOperator = ActivateViewOperator.SpecificView(this, item))
            {
                viewOperator.Execute();
            }
        }

        private void ItemMouseLeftDownHandler(
            RsViewGroupItemControl item,
            ItemMouseLeftDownEventArgs args)
        {
            args.Handled = true;
            using (ScopedViewOperator viewOperator = ActivateViewOperator.SpecificView(this, item))
            {
                viewOperator.Execute();
            }
        }

        private void ItemPreviewGotFocusHandler(
            RsViewGroupItemControl item,
            ItemPreviewGotFocusEventArgs args)
        {
            args.Handled = true;
            using (ScopedViewOperator viewOperator = ActivateViewOperator.SpecificView(this, item))
            {
                viewOperator.Execute();
            }
        }

        /// <summary>
        /// Marks every layout event handled; inside an operation only the affected group is
        /// recorded, outside one a new Layout snapshot is written immediately.
        /// </summary>
        private void LayoutValueChangedHandler(UIElement sender, RoutedEventArgs args)
        {
            args.Handled = true;
            // An item reports its own group, so group-level resolution covers changes raised by
            // either a group or one of its items.
            if (_rootScope != null)
            {
                _rootScope.LayoutChanged = true;
                if (sender is RsViewGroupControl group)
                {
                    _rootScope.AddChangedGroup(group);
                }
                else if (sender is RsViewGroupItemControl item)
                {
                    RsViewGroupControl changed = RsViewGroupControl.GroupFromItem(item);
                    if (changed != null)
                    {
                        _rootScope.AddChangedGroup(changed);
                    }
                }
            }
            else
            {
                // The flag keeps OnLayoutChanged from treating this snapshot as a new layout that
                // needs a rebuild.
                _synchronizingLayoutToView = true;
                _layout.SetValue(this, CreateLayout());
                _synchronizingLayoutToView = false;
            }
        }

        /// <summary>
        /// Pushes an ActiveView set from outside down to the matching view, or clears the active
        /// view when no view matches.
        /// </summary>
        private void OnActiveViewChanged(object newValue)
        {
            // Changes written by SynchronizeActiveView already reflect the views, so they are not
            // sent back.
            if (_synchronizingActiveViewFromInternal)
            {
                return;
            }

            // A null generator or an item without a view both lead to ClearActiveView.
            RsDockingView internalView = _generator?.GetViewFromItem(newValue);
            if (internalView == null)
            {
                ClearActiveView();
            }
            else
            {
                internalView.SetCurrentValue(RsDockingView.IsActiveProperty, true);
            }
        }

        /// <summary>
        /// Tears down all views and windows, then marks the manager closed.
        /// </summary>
        private void OnClose()
        {
            // Focus is checked in the main tree and in every floating window before teardown,
            // because teardown removes the focused element.
            bool wasKeyboardFocusWithin = this.IsKeyboardFocusWithin;
            if (!wasKeyboardFocusWithin)
            {
                foreach (RsDockingFloatingWindow window in WindowManager)
                {
                    wasKeyboardFocusWithin = wasKeyboardFocusWithin || window.IsKeyboardFocusWithin;
                }
            }

            // Views are detached and deselected before the visual tree and windows are torn down.
            foreach (RsDockingView view in _generator.AllGenerated)
            {
                RemoveLogicalChild(view);
                RemoveFromActivationHistory(view);
                view.SetCurrentValue(RsDockingView.IsSelectedProperty, false);
                view.SetCurrentValue(RsDockingView.IsActiveProperty, false);
            }

            ViewOperator.TearDownVisualTree(this);
            WindowManager.Close();
            _generator?.Close();
            // Setting this to true keeps MeasureOverride from rebuilding the tree after the close.
            _layoutBuilt = true;
            _internalActiveView.SetValue(this, null);
            RemoveCurrentChild();
            _closed = true;

            // If focus was inside the docking area, it is moved to the manager with the flag set
            // so no activation follows.
            if (wasKeyboardFocusWithin)
            {
                _clearingActiveView = true;
                this.Focus();
                _clearingActiveView = false;
            }
        }

        /// <summary>
        /// Activation is posted to the window's dispatcher at Render priority rather than run
        /// inside the activation event.
        /// </summary>
        private void OnFloatingWindowActivated(object sender, EventArgs e)
        {
            RsDockingFloatingWindow window = (RsDockingFloatingWindow)sender;
            Action action = () => ActivateViewOperator.InWindow(window);
            window.Dispatcher.BeginInvoke(action, System.Windows.Threading.DispatcherPriority.Render);
        }

        /// <summary>
        /// Runs the closing operator for the window and copies its Cancelled result into the event,
        /// keeping the window from collapsing while the operator runs.
        /// </summary>
        private void OnFloatingWindowClosing(object sender, CancelEventArgs e)
        {
            RsDockingFloatingWindow window = (RsDockingFloatingWindow)sender;
            DockingProperties.SetCanCollapse(window, false);
            using (FloatingWindowClosingOperator closingOperator =
                new FloatingWindowClosingOperator(this, window))
            {
                closingOperator.Execute();
                e.Cancel = closingOperator.Cancelled;
            }
            DockingProperties.SetCanCollapse(window, true);
        }

        /// <summary>
        /// Inside an operation the new view is only recorded and synchronized when the root scope
        /// is disposed; outside one it is synchronized at once inside its own scope.
        /// </summary>
        private void OnInternalActiveViewChanged(
            RsDockingView oldValue,
            RsDockingView newValue)
        {
            if (_rootScope != null)
            {
                _rootScope.SetViewToActivate(newValue);
                return;
            }

            // The scope has no operator, so its Dispose does not synchronize again; the
            // synchronization happens directly below.
            using (StartScopedViewOperation(null))
            {
                RsViewGroupItemControl oldActive =
                    ViewOperator.FindView(this, oldValue);
                RsViewGroupItemControl newActive =
                    ViewOperator.FindView(this, newValue);

                SynchronizeActiveView(oldValue,oldActive, newActive);
            }
        }

        /// <summary>
        /// A new Layout set from outside schedules a rebuild on the next measure; snapshots written
        /// by the manager itself do not.
        /// </summary>
        private void OnLayoutChanged()
        {
            if (_closed)
            {
                throw new InvalidOperationException();
            }

            // Inside a root scope the value comes from the scope's UpdateLayout, which already
            // matches the visual tree.
            if (_rootScope == null &&
                !_synchronizingLayoutToView)
            {
                _layoutBuilt = false;
                this.InvalidateMeasure();
            }
        }

        private void OnToolWindowIsHiddenChangedRequested(object sender, EventArgs e)
        {
            RsToolWindow toolWindow = (RsToolWindow)sender;
            using (ScopedViewOperator viewOperator =
                new IsHiddenValueChangedOperator(this, toolWindow))
            {
                viewOperator.Execute();
            }
        }

        private void OnViewIsActiveChangedRequested(object sender, EventArgs e)
        {
            RsDockingView view = (RsDockingView)sender;
            using (ScopedViewOperator viewOperator =
                new IsActiveValueChangedOperator(this, view))
            {
                viewOperator.Execute();
            }
        }

        private void OnViewIsSelectedChangedRequested(object sender, EventArgs e)
        {
            RsDockingView view = (RsDockingView)sender;
            using (ScopedViewOperator viewOperator =
                new IsSelectedValueChangedOperator(this, view))
            {
                viewOperator.Execute();
            }
        }

        /// <summary>
        /// Removes the auto-hide control from both the visual and logical trees and forgets it.
        /// </summary>
        private void RemoveCurrentChild()
        {
            if (VisualChild != null)
            {
                this.RemoveVisualChild(VisualChild);
                RemoveLogicalChild(VisualChild);
                VisualChild = null;
            }
        }

        /// <summary>
        /// Removes the first history entry for the view and stops, returning right after the
        /// removal so the enumeration never continues over the changed list.
        /// </summary>
        private void RemoveFromActivationHistory(RsDockingView view)
        {
            foreach (RsViewGroupItemControl control in _activationHistory)
            {
                if (control.View == view)
                {
                    _activationHistory.Remove(control);
                    return;
                }
            }
        }

        /// <summary>
        /// Adds the new child to the logical tree and then the visual tree, and forces an immediate
        /// layout pass.
        /// </summary>
        private void SetVisualChild(RsAutoHideControl element)
        {
            VisualChild = element;
            if (VisualChild != null)
            {
                AddLogicalChild(VisualChild);
                this.AddVisualChild(VisualChild);
            }

            this.InvalidateArrange();
            this.InvalidateMeasure();
            this.UpdateLayout();
        }

        /// <summary>
        /// Moves the active state from the old view to the new item control, moves focus into its
        /// content and writes the matching item to ActiveView and ActiveToolWindow.
        /// </summary>
        private void SynchronizeActiveView(
            RsDockingView oldView,
            RsViewGroupItemControl oldActive,
            RsViewGroupItemControl newActive)
        {
            // The flag makes CoerceActiveView pass the written value through and
            // OnActiveViewChanged ignore it, so this write does not loop back into the views.
            _synchronizingActiveViewFromInternal = true;

            if (oldActive != null)
            {
                oldActive.IsActive = false;
            }

            // The old view is cleared directly as well, covering the case where it has no item
            // control in the tree.
            if (oldView != null && oldView.IsActive)
            {
                oldView.IsActive = false;
            }

            if (newActive != null)
            {
                ViewOperator.SetFocusOnContent(newActive);
                newActive.IsActive = true;
                // The item behind the new view becomes ActiveView; ActiveToolWindow gets the same
                // item only when the view is a tool window. Example: activating a document whose
                // item is D gives ActiveView D and ActiveToolWindow null.
                object newActiveViewModel = _generator.GetItemFromView(newActive.View);
                if (newActiveViewModel != null)
                {
                    this.SetCurrentValue(ActiveViewProperty, newActiveViewModel);
                    this.ActiveToolWindow =
                        newActive.View is RsToolWindow ? newActiveViewModel : null;
                }
                else
                {
                    this.SetCurrentValue(ActiveViewProperty, null);
                    this.ActiveToolWindow = null;
                }
            }
            else
            {
                this.SetCurrentValue(ActiveViewProperty, null);
                this.ActiveToolWindow = null;
            }

            // Cleared at the end so later outside changes to ActiveView are handled normally
            // again.
            _synchronizingActiveViewFromInternal = false;
        }

        private void UnhookView(RsDockingView view)
        {
            view.IsSelectedChangeRequested -= OnViewIsSelectedChangedRequested;
            view.IsActiveChangeRequested -= OnViewIsActiveChangedRequested;
            if (view is RsToolWindow toolWindow)
            {
                toolWindow.IsHiddenChangeRequested -= OnToolWindowIsHiddenChangedRequested;
            }
        }

        /// <summary>
        /// Focus inside a view's content makes that view the internal active view, which runs
        /// OnInternalActiveViewChanged.
        /// </summary>
        private void ViewContentFocusedHandler(UIElement sender, ViewContentFocusedEventArgs args)
        {
            if (InternalActiveView != args.View)
            {
                this.SetValue(InternalActiveViewProperty, args.View);
            }
        }

        /// <summary>
        /// Tearing a header drags the whole group found as the header's visual ancestor; the
        /// relative point is passed to the operator.
        /// </summary>
        private void ViewGroupHeaderTornHandler(
            RsViewGroupHeaderControl sender,
            ViewGroupHeaderTornEventArgs args)
        {
            args.Handled = true;
            RsViewGroupControl instigator =
                TreeNavigation.GetVisualAncestor<RsViewGroupControl>(sender);
            using (ScopedViewOperator viewOperator =
                new ViewGroupTornOperator(this, instigator, args.RelativePoint))
            {
                viewOperator.Execute();
            }
        }

        /// <summary>
        /// Tearing an item drags just that item, starting from the relative point in the event.
        /// </summary>
        private void ViewGroupItemTornHandler(
            RsViewGroupItemControl sender,
            ViewGroupItemTornEventArgs args)
        {
            args.Handled = true;
            using (ScopedViewOperator viewOperator =
                new ViewItemTornOperator(this, sender, args.RelativePoint))
            {
                viewOperator.Execute();
            }
        }

        /// <summary>
        /// Creates RsDocument views and their presenters for items of the documents source.
        /// </summary>
        private class DocumentCollection : DockingItemsSourceCollection
        {
            private readonly RsDockingManager _manager;

            public DocumentCollection(RsDockingManager manager)
            {
                _manager = manager;
            }

            /// <summary>
            /// Document presenters are not focusable themselves.
            /// </summary>
            internal override RsViewContentPresenter CreateContentPresenterForItem()
            {
                return new RsDocumentContentPresenter() { Focusable = false };
            }

            internal override RsDockingView GetDockingViewForItem()
            {
                return new RsDocument();
            }

            /// <summary>
            /// A DocumentTemplate set on the manager wins; the selector is asked only when it is
            /// null, and the result is null when neither is set.
            /// </summary>
            internal override IDockingViewTemplate GetTemplate(object item)
            {
                IDockingViewTemplate result = _manager.DocumentTemplate;
                if (result == null)
                {
                    DocumentTemplateSelector selector = _manager.DocumentTemplateSelector;
                    result = selector?.SelectTemplate(item);
                }

                return result;
            }
        }

        /// <summary>
        /// Collects drop targets for a dragged group either in the main docking area or in one
        /// floating window.
        /// </summary>
        private class ManagerDropAreaCreator : DropAreaCreator
        {
            private readonly RsAutoHideControl _autoHideControl;
            private readonly RsViewGroupControl _dropping;
            private readonly IEnumerable<RsViewGroupControl> _groups;
            private readonly RsDockingManager _manager;

            /// <summary>
            /// For the main area, groups inside floating windows are left out.
            /// </summary>
            public ManagerDropAreaCreator(RsDockingManager manager, RsViewGroupControl dropping)
            {
                _autoHideControl = manager.VisualChild;
                _dropping = dropping;
                _manager = manager;
                _groups = ViewOperator.VisualTree.GetGroupsExcludingFloating(manager);
            }

            /// <summary>
            /// For a floating window, only that window's groups count and its content, if it is an
            /// auto-hide control, supplies the container area.
            /// </summary>
            public ManagerDropAreaCreator(RsDockingFloatingWindow window, RsViewGroupControl dropping)
            {
                _autoHideControl = window.Content as RsAutoHideControl;
                _dropping = dropping;
                _manager = window.WindowManager.Manager;
                _groups = ViewOperator.VisualTree.GetGroups(window);
            }

            protected override RsViewGroupControl DroppedGroup
            {
                get { return _dropping; }
            }

            protected override RsDockingManager Manager
            {
                get { return _manager; }
            }

            /// <summary>
            /// Yields one container area from the auto-hide control, or none when there is no
            /// control or it returns no area.
            /// </summary>
            protected override IEnumerable<IDropArea> CreateContainerAreas(
                DropAreaCreationArgs args)
            {
                IDropArea area = _autoHideControl?.CreateDropArea(args);
                if (area == null)
                {
                    return Array.Empty<IDropArea>();
                }

                return new IDropArea[] { area };
            }

            protected override IEnumerable<RsViewGroupControl> GetGroups()
            {
                return _groups;
            }
        }

        /// <summary>
        /// Returned for nested operations; its Dispose does nothing, so only the root scope
        /// finishes the work.
        /// </summary>
        private class PerformViewOperationScope : IDisposable
        {
            public PerformViewOperationScope(RsDockingManager manager)
            {
                Manager = manager;
            }

            public RsDockingManager Manager { get; }

            /// <summary>
            /// Deliberately empty: the enclosing root scope does the synchronizing.
            /// </summary>
            public void Dispose()
            {
            }
        }

        /// <summary>
        /// When used with synchronous operations is meant to only allow one synchronizing step
        /// when adding, removing and changing the views. This is an optimisation step to allow
        /// updating the docking managing only after a number of visual changes have been made.
        /// </summary>
        private class RootPerformViewOperationScope : IDisposable
        {
            /// <summary>
            /// The internal active view at the moment the scope opened, used as the old view when
            /// the active view is synchronized on Dispose.
            /// </summary>
            private readonly RsDockingView _pinnedActiveView;
            private readonly List<RsViewGroupControl> _viewGroupsChanged;
            private readonly ViewOperator _viewOperator;
            private bool _disposing;
            /// <summary>
            /// Set by SetViewToActivate; without it Dispose leaves the active view unchanged.
            /// </summary>
            private bool _needToSynchronizeActiveView;

            /// <summary>
            /// Opening the root scope unhooks every generated view, so IsSelected, IsActive and
            /// IsHidden changes made by the operator do not start new operators.
            /// </summary>
            public RootPerformViewOperationScope(
                RsDockingManager manager,
                ViewOperator viewOperator)
            {
                _pinnedActiveView = manager.InternalActiveView;
                _viewGroupsChanged = new List<RsViewGroupControl>();
                _viewOperator = viewOperator;
                Manager = manager;
                UnhookAll();
            }

            public RsDockingView ActiveView { get; private set; }

            /// <summary>
            /// Gets or sets a value indicating whether the docking manager has been closed
            /// inside this scope.
            /// </summary>
            public bool HasClosed { get; set; }

            /// <summary>
            /// Gets or sets a value indicating whether the layout has been changed by this child
            /// layout scope and needs to be updated once the synchronisation is finished.
            /// </summary>
            public bool LayoutChanged { get; set; }

            public RsDockingManager Manager { get; }

            /// <summary>
            /// Records each changed group once; changes reported during Dispose are ignored, so
            /// resolving groups cannot add to the list being resolved.
            /// </summary>
            public void AddChangedGroup(RsViewGroupControl group)
            {
                if (!_disposing && !_viewGroupsChanged.Contains(group))
                {
                    _viewGroupsChanged.Add(group);
                }
            }

            /// <summary>
            /// Finishes the operation: resolves changed groups, synchronizes the active view,
            /// snapshots the layout and rehooks views, or after a close only clears the active
            /// view.
            /// </summary>
            public void Dispose()
            {
                _disposing = true;
                if (!HasClosed)
                {
                    // Scopes opened without an operator skip group resolution, active view
                    // synchronization and the layout snapshot.
                    if (_viewOperator != null)
                    {
                        _viewOperator.ResolveGroups(_viewGroupsChanged);
                        if (_needToSynchronizeActiveView)
                        {
                            RsViewGroupItemControl oldActive =
                                ViewOperator.FindView(Manager, _pinnedActiveView);
                            RsViewGroupItemControl newActive =
                                ViewOperator.FindView(Manager, ActiveView);
                            Manager.SynchronizeActiveView(_pinnedActiveView, oldActive, newActive);
                        }

                        // The snapshot is written while _rootScope is still set, so
                        // OnLayoutChanged does not schedule a rebuild for it.
                        if (LayoutChanged)
                        {
                            UpdateLayout();
                        }
                    }

                    HookAll();
                }
                else
                {
                    // After a close no views remain to rehook; the active view is cleared and
                    // ActiveView set to null.
                    _internalActiveView.SetValue(Manager, null);
                    Manager.SynchronizeActiveView(_pinnedActiveView, null, null);
                }

                // Cleared last, so the next operation gets a new root scope.
                Manager._rootScope = null;
            }

            /// <summary>
            /// Called from OnInternalActiveViewChanged; a later call in the same scope replaces the
            /// earlier view.
            /// </summary>
            public void SetViewToActivate(RsDockingView view)
            {
                ActiveView = view;
                _needToSynchronizeActiveView = true;
            }

            /// <summary>
            /// Goes through the ViewGenerator property, which creates the generator if it does not
            /// exist yet.
            /// </summary>
            private void HookAll()
            {
                foreach (RsDockingView view in Manager.ViewGenerator.AllGenerated)
                {
                    Manager.HookView(view);
                }
            }

            private void UnhookAll()
            {
                foreach (RsDockingView view in Manager.ViewGenerator.AllGenerated)
                {
                    Manager.UnhookView(view);
                }
            }

            /// <summary>
            /// Takes a snapshot of the current visual tree and writes it to Layout.
            /// </summary>
            private void UpdateLayout()
            {
                _layout.SetValue(Manager, Manager.CreateLayout());
            }
        }

        /// <summary>
        /// Creates RsToolWindow views and their presenters for items of the tool windows source.
        /// </summary>
        private class ToolWindowCollection : DockingItemsSourceCollection
        {
            private readonly RsDockingManager _manager;

            public ToolWindowCollection(RsDockingManager manager)
            {
                _manager = manager;
            }

            /// <summary>
            /// Unlike document presenters, tool window presenters keep their default focusability.
            /// </summary>
            internal override RsViewContentPresenter CreateContentPresenterForItem()
            {
                return new RsToolWindowContentPresenter();
            }

            internal override RsDockingView GetDockingViewForItem()
            {
                return new RsToolWindow();
            }

            /// <summary>
            /// A ToolWindowTemplate set on the manager wins; the selector is asked only when it is
            /// null, and the result is null when neither is set.
            /// </summary>
            internal override IDockingViewTemplate GetTemplate(object item)
            {
                IDockingViewTemplate result = _manager.ToolWindowTemplate;
                if (result == null)
                {
                    ToolWindowTemplateSelector selector = _manager.ToolWindowTemplateSelector;
                    result = selector?.SelectTemplate(item);
                }

                return result;
            }
        }
        #endregion
    }
}
