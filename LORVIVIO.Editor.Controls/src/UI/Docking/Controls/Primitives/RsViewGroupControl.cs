/*
 * Hosts a group of docked views as tabs in a single-selection MultiSelector and mirrors the
 * selected tab's content, title, templates and tool tip into its own properties for the template
 * to show. Item containers are RsViewGroupItemControl, and adding or removing items sets or clears
 * their Owner. Those changes also recompute the group's own Visibility from whether any item is
 * visible, and recompute VisualState. ViewGroupSelection keeps a most-recently-selected history
 * that picks the next tab when the selected one is removed, falling back to a scan of the items.
 * Reordering a tab moves it within Items while a flag suppresses the usual add and remove
 * handling.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Collections.Specialized;
using LORVIVIO.Editor.UI.Data;

namespace LORVIVIO.Editor.UI.Docking.Controls.Primitives
{
    /// <summary>
    /// Represents a pane that hosts a tabbed group of docked views.
    /// </summary>
    [TemplatePart(Name = ContentHostPartName, Type = typeof(ContentPresenter))]
    [TemplatePart(Name = PanelPartName, Type = typeof(Panel))]
    [TemplatePart(Name = HiddenTabButtonPartName, Type = typeof(Button))]
    public abstract class RsViewGroupControl : MultiSelector
    {
        #region Static Fields

        /// <summary>
        /// The dependency property for the <see cref="Content"/> property.
        /// </summary>
        public static readonly DependencyProperty ContentProperty;

        /// <summary>
        /// The dependency property for the <see cref="ContentTemplate"/> property.
        /// </summary>
        public static readonly DependencyProperty ContentTemplateProperty;

        /// <summary>
        /// Identifies ContentTemplateSelector, copied from the selected tab with the other content
        /// properties.
        /// </summary>
        public static readonly DependencyProperty ContentTemplateSelectorProperty;

        /// <summary>
        /// Identifies ShowWindowTitleBar. A change re-runs UpdateVisualState, where a true value
        /// wins over every other state.
        /// </summary>
        public static readonly DependencyProperty ShowWindowTitleBarProperty;

        /// <summary>
        /// The dependency property for the <see cref="TitleContent"/> property.
        /// </summary>
        public static readonly DependencyProperty TitleContentProperty;

        /// <summary>
        /// Identifies TitleContentTemplate, copied from the selected tab.
        /// </summary>
        public static readonly DependencyProperty TitleContentTemplateProperty;

        /// <summary>
        /// Identifies TitleContentTemplateSelector, copied from the selected tab.
        /// </summary>
        public static readonly DependencyProperty TitleContentTemplateSelectorProperty;

        /// <summary>
        /// Identifies TitleToolTip, the only one of these with a public setter. It is still
        /// overwritten from the selected tab whenever the selection changes or the template is
        /// applied.
        /// </summary>
        public static readonly DependencyProperty TitleToolTipProperty;

        /// <summary>
        /// Identifies VisualState, which only UpdateVisualState writes; its default is Normal.
        /// </summary>
        public static readonly DependencyProperty VisualStateProperty;

        /// <summary>
        /// Identifies the PART_ContentHost template part.
        /// </summary>
        private const string ContentHostPartName = "PART_ContentHost";

        /// <summary>
        /// Identifies the PART_HiddenTabButton template part.
        /// </summary>
        private const string HiddenTabButtonPartName = "PART_HiddenTabButton";

        /// <summary>
        /// Identifies the PART_Panel template part.
        /// </summary>
        private const string PanelPartName = "PART_Panel";

        /// <summary>
        /// Typed wrappers behind the public identifiers. The static constructor initialises each
        /// one and publishes its Property, and the CLR properties read and write through them.
        /// </summary>
        private static readonly LORVIVIO.Editor.UI.Data.DependencyProperty<RsViewGroupControl, object?> _content;

        private static readonly LORVIVIO.Editor.UI.Data.DependencyProperty<RsViewGroupControl, DataTemplate?> _contentTemplate;

        private static readonly LORVIVIO.Editor.UI.Data.DependencyProperty<RsViewGroupControl, DataTemplateSelector?> _contentTemplateSelector;

        private static readonly LORVIVIO.Editor.UI.Data.DependencyProperty<RsViewGroupControl, bool> _showWindowTitleBar;

        private static readonly LORVIVIO.Editor.UI.Data.DependencyProperty<RsViewGroupControl, object?> _titleContent;

        private static readonly LORVIVIO.Editor.UI.Data.DependencyProperty<RsViewGroupControl, DataTemplate?> _titleContentTemplate;

        private static readonly LORVIVIO.Editor.UI.Data.DependencyProperty<RsViewGroupControl, DataTemplateSelector?> _titleContentTemplateSelector;

        private static readonly LORVIVIO.Editor.UI.Data.DependencyProperty<RsViewGroupControl, string?> _titleToolTip;

        private static readonly LORVIVIO.Editor.UI.Data.DependencyProperty<RsViewGroupControl, VisualStates> _visualState;

        #endregion Static Fields

        #region Fields

        /// <summary>
        /// Most-recently-selected history, used to choose a replacement when the selected tab is
        /// removed.
        /// </summary>
        private readonly ViewGroupSelection _selection;

        /// <summary>
        /// PART_ContentHost from the current template; null before a template is applied or when
        /// the part is absent.
        /// </summary>
        private DependencyObject? _contentHost;

        /// <summary>
        /// PART_HiddenTabButton, if present. Its Click handler is detached and reattached each time
        /// the template is applied.
        /// </summary>
        private Button? _hiddenTabButton;

        /// <summary>
        /// True only while OnViewGroupItemReordered moves an item. While it is set, the container
        /// and items-changed overrides return at once, so a move is not handled as a removal plus
        /// an addition.
        /// </summary>
        private bool _reordering;

        #endregion

        #region Constructors

        /// <summary>
        /// Initialises static members of the <see cref="RsViewGroupControl"/> class.
        /// </summary>
        static RsViewGroupControl()
        {
            // Every property except TitleToolTip is registered with PropertyOptions.ReadOnly, and
            // their setters are internal or private.
            _content.Initialise("Content", PropertyOptions.ReadOnly);
            ContentProperty = _content.Property;
            _contentTemplate.Initialise("ContentTemplate", PropertyOptions.ReadOnly);
            ContentTemplateProperty = _contentTemplate.Property;
            _contentTemplateSelector.Initialise(nameof(ContentTemplateSelector), PropertyOptions.ReadOnly);
            ContentTemplateSelectorProperty = _contentTemplateSelector.Property;
            _titleToolTip.Initialise("TitleToolTip");
            TitleToolTipProperty = _titleToolTip.Property;
            // ShowWindowTitleBar is the only property here with a change callback, which
            // recomputes the visual state.
            _showWindowTitleBar.Initialise(nameof(ShowWindowTitleBar), OnVisualStatePropertyChanged, PropertyOptions.ReadOnly);
            ShowWindowTitleBarProperty = _showWindowTitleBar.Property;
            _titleContent.Initialise(nameof(TitleContent), PropertyOptions.ReadOnly);
            TitleContentProperty = _titleContent.Property;
            _titleContentTemplate.Initialise(nameof(TitleContentTemplate), PropertyOptions.ReadOnly);
            TitleContentTemplateProperty = _titleContentTemplate.Property;
            _titleContentTemplateSelector.Initialise(nameof(TitleContentTemplateSelector), PropertyOptions.ReadOnly);
            TitleContentTemplateSelectorProperty = _titleContentTemplateSelector.Property;
            _visualState.Initialise(nameof(VisualState), VisualStates.Normal, PropertyOptions.ReadOnly);
            VisualStateProperty = _visualState.Property;

            // Sets the CanCollapse default to true for this control type.
            DockingProperties.CanCollapseProperty.OverrideMetadata<RsViewGroupControl, bool>(true);
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="RsViewGroupControl"/> class.
        /// </summary>
        internal RsViewGroupControl()
        {
            // The history keeps a reference to this group so it can look up containers by index.
            _selection = new ViewGroupSelection(this);
            // Listens for the reordered event from item controls; the handler marks it handled and
            // moves the item.
            RsViewGroupItemControl.AddReorderedEventHandler(this, OnViewGroupItemReordered);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the content displayed in the control.
        /// </summary>
        public object? Content
        {
            get => _content.GetValue(this);
            internal set => _content.SetValue(this, value);
        }

        /// <summary>
        /// Gets the <see cref="DataTemplate"/> used to display the <see cref="Content"/>.
        /// </summary>
        public DataTemplate? ContentTemplate
        {
            get => _contentTemplate.GetValue(this);
            internal set => _contentTemplate.SetValue(this, value);
        }

        /// <summary>
        /// Gets the template selector for Content, copied from the selected tab.
        /// </summary>
        public DataTemplateSelector? ContentTemplateSelector
        {
            get => _contentTemplateSelector.GetValue(this);
            internal set => _contentTemplateSelector.SetValue(this, value);
        }

        /// <summary>
        /// Gets the tab item panel for the control.
        /// </summary>
        public RsViewGroupControlPanel? Panel { get; private set; }

        /// <summary>
        /// Gets whether the group shows a window title bar; true forces the TitleBar visual state.
        /// </summary>
        public bool ShowWindowTitleBar
        {
            get => _showWindowTitleBar.GetValue(this);
            internal set => _showWindowTitleBar.SetValue(this, value);
        }

        /// <summary>
        /// Gets the content displayed in the title.
        /// </summary>
        public object? TitleContent
        {
            get => _titleContent.GetValue(this);
            internal set => _titleContent.SetValue(this, value);
        }

        /// <summary>
        /// Gets the template for TitleContent, copied from the selected tab.
        /// </summary>
        public DataTemplate? TitleContentTemplate
        {
            get => _titleContentTemplate.GetValue(this);
            internal set => _titleContentTemplate.SetValue(this, value);
        }

        /// <summary>
        /// Gets the template selector for TitleContent, copied from the selected tab.
        /// </summary>
        public DataTemplateSelector? TitleContentTemplateSelector
        {
            get => _titleContentTemplateSelector.GetValue(this);
            internal set => _titleContentTemplateSelector.SetValue(this, value);
        }

        /// <summary>
        /// Gets or sets the tool tip of the title.
        /// </summary>
        public string? TitleToolTip
        {
            get => _titleToolTip.GetValue(this);
            set => _titleToolTip.SetValue(this, value);
        }

        /// <summary>
        /// Makes the selected tab of this group the active view, when the group and the tab are
        /// visible.
        /// </summary>
        /// <returns>
        /// True when a tab was made active; otherwise, false.
        /// </returns>
        internal bool Activate()
        {
            if (this.Visibility != Visibility.Visible ||
                !(this.SelectedItem is RsViewGroupItemControl item) ||
                item.Visibility != Visibility.Visible)
            {
                return false;
            }

            item.IsActive = true;
            return true;
        }

        /// <summary>
        /// Counts items that are not Collapsed, so Hidden items are included. Each item is cast to
        /// FrameworkElement, so any other item type throws InvalidCastException.
        /// </summary>
        public int VisibleItemCount
        {
            get
            {
                int count = 0;
                foreach (object item in Items)
                {
                    if (((FrameworkElement)item).Visibility != Visibility.Collapsed)
                    {
                        count++;
                    }
                }
                return count;
            }
        }

        /// <summary>
        /// Written only by UpdateVisualState.
        /// </summary>
        public VisualStates VisualState
        {
            get => _visualState.GetValue(this);
            private set => _visualState.SetValue(this, value);
        }

        /// <summary>
        /// The content host as a FrameworkElement, or null when the part is missing or of another
        /// type.
        /// </summary>
        internal FrameworkElement ContentHost => _contentHost as FrameworkElement;

        /// <summary>
        /// Yields only items that are themselves RsViewGroupItemControl; data items with generated
        /// containers are skipped.
        /// </summary>
        internal IEnumerable<RsViewGroupItemControl> Views
        {
            get
            {
                foreach (object item in Items)
                {
                    if (item is RsViewGroupItemControl view)
                    {
                        yield return view;
                    }
                }
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Can run more than once. The old button's handler is detached first, so a replaced button
        /// stays unsubscribed and a reused one is not subscribed twice.
        /// </summary>
        public override void OnApplyTemplate()
        {
            if (_hiddenTabButton != null)
            {
                _hiddenTabButton.Click -= OnHiddenTabButtonClicked;
            }

            base.OnApplyTemplate();

            _contentHost = GetTemplateChild(ContentHostPartName);
            // Null when PART_Panel is missing or is not an RsViewGroupControlPanel.
            Panel = GetTemplateChild(PanelPartName) as RsViewGroupControlPanel;
            _hiddenTabButton = GetTemplateChild(HiddenTabButtonPartName) as Button;
            if (_hiddenTabButton != null)
            {
                _hiddenTabButton.Click += OnHiddenTabButtonClicked;
            }
            // Refreshes the mirrored properties now that a content host may exist, so the selected
            // tab's alignments reach it.
            UpdateContentAndTitleProperties();
        }

        internal abstract RsViewGroupControl CreateInstance(DockingViewFactory factory);

        /// <summary>
        /// Uses the logical Parent, so it returns null for an item whose parent is not a group.
        /// </summary>
        internal static RsViewGroupControl? GroupFromItem(RsViewGroupItemControl item)
        {
            return item.Parent as RsViewGroupControl;
        }

        /// <summary>
        /// The first visible item's HideTab decides the HiddenTabs state, so a child's change must
        /// recompute it.
        /// </summary>
        internal void OnChildHideTabValueChanged()
        {
            UpdateVisualState();
        }

        /// <summary>
        /// Picks a replacement from the history, then from a scan after startIndex, and clears the
        /// selection when no tab is selectable. SetCurrentValue sets IsSelected without discarding
        /// a binding on it.
        /// </summary>
        internal void SelectNextItemOrClearSelection(int startIndex)
        {
            RsViewGroupItemControl? next = _selection.GetNextSelection(startIndex);
            if (next != null)
            {
                next.SetCurrentValue(Selector.IsSelectedProperty, true);
            }
            else
            {
                this.UnselectAll();
            }
        }

        /// <summary>
        /// Skipped during a reorder so the moved tab keeps its container state. Otherwise clearing
        /// a tab can collapse the group and change its visual state.
        /// </summary>
        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            if (_reordering)
            {
                return;
            }

            if (element is RsViewGroupItemControl control)
            {
                control.Clear(item);
            }
            else
            {
                base.ClearContainerForItemOverride(element, item);
            }

            ResolveVisibility();
            UpdateVisualState();
        }

        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
            // Forces single selection, matching the one SelectedItem whose content is mirrored.
            this.CanSelectMultipleItems = false;
        }

        /// <summary>
        /// Ignored entirely during a reorder, base call included, so the removal and insertion of a
        /// move leave ownership, history and selection alone.
        /// </summary>
        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs args)
        {
            if (_reordering)
            {
                return;
            }

            base.OnItemsChanged(args);

            // Removed tabs leave the history before a replacement is chosen below, so a removed
            // tab cannot be picked.
            if (args.OldItems != null)
            {
                foreach (object item in args.OldItems)
                {
                    if (item is RsViewGroupItemControl control)
                    {
                        _selection.Remove(control);
                        control.Owner = null;
                    }
                }
            }

            if (args.NewItems != null)
            {
                foreach (object item in args.NewItems)
                {
                    if (item is RsViewGroupItemControl control)
                    {
                        control.Owner = this;
                    }
                }
            }

            // Only for Remove actions, and only when the selected index is out of range or the
            // selected item was removed. For example, removing the selected B from A, B, C, D with
            // an empty history passes 2. The scan's first step goes to 3, which wraps to 0, so A
            // is tried first.
            if (args.Action == NotifyCollectionChangedAction.Remove &&
                !IsSelectionValid(args.OldItems))
            {
                SelectNextItemOrClearSelection(args.OldStartingIndex + 1);
            }

            UpdateVisualState();
            // Raised after ownership, selection and visual state are updated.
            DockingEvents.RaiseLayoutItemsChangedEvent(this);
        }

        /// <summary>
        /// The layout event is raised first. The new tab then moves to the front of the history and
        /// the mirrored properties are refreshed, all before base raises SelectionChanged, so its
        /// handlers see the new Content. A null selection is ignored by the history.
        /// </summary>
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            DockingEvents.RaiseLayoutSelectionChangedEvent(this);

            RsViewGroupItemControl item = this.SelectedItem as RsViewGroupItemControl;
            _selection.Add(item);

            UpdateContentAndTitleProperties();

            base.OnSelectionChanged(e);
        }

        /// <summary>
        /// Skipped during a reorder. Prepared tabs receive the group's ItemTemplate and
        /// ItemTemplateSelector, then visibility and visual state are recomputed because a visible
        /// tab may have appeared.
        /// </summary>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            if (_reordering)
            {
                return;
            }

            if (element is RsViewGroupItemControl treeViewItem)
            {
                treeViewItem.Prepare(item, ItemTemplate, ItemTemplateSelector);
            }
            else
            {
                base.PrepareContainerForItemOverride(element, item);
            }

            ResolveVisibility();
            UpdateVisualState();
        }

        /// <summary>
        /// Change callback for ShowWindowTitleBar.
        /// </summary>
        private static void OnVisualStatePropertyChanged(DependencyObject source)
        {
            ((RsViewGroupControl)source).UpdateVisualState();
        }

        /// <summary>
        /// Resolves the container for a selected item. It returns the item itself when it is a
        /// container, otherwise the container at index if that holds this item, otherwise a lookup
        /// by item. A null item or negative index gives null.
        /// </summary>
        private RsViewGroupItemControl? GetContainer(object? item, int index)
        {
            if (item == null || index < 0)
            {
                return null;
            }

            if (item is RsViewGroupItemControl)
            {
                return (item as RsViewGroupItemControl);
            }
            return GetContainerFromIndex(item, index) ?? GetContainerFromItem(item);
        }

        private RsViewGroupItemControl? GetContainerFromIndex(object item, int index)
        {
            RsViewGroupItemControl container = GetTypedContainerFromIndex(index);
            // A container at index that holds a different item is rejected, so the caller falls
            // back to the lookup by item.
            return (container == null || object.Equals(GetItemFromContainer(container), item)) ? container : null;
        }

        private RsViewGroupItemControl? GetContainerFromItem(object item)
        {
            return ItemContainerGenerator.ContainerFromItem(item) as RsViewGroupItemControl;
        }

        /// <summary>
        /// Only Visible items count here; Hidden and Collapsed items are skipped, unlike in
        /// VisibleItemCount.
        /// </summary>
        private RsViewGroupItemControl? GetFirstVisibleItem()
        {
            foreach (object item in Items)
            {
                if (item is RsViewGroupItemControl container && container.Visibility == Visibility.Visible)
                {
                    return container;
                }
            }
            return null;
        }

        private object? GetItemFromContainer(DependencyObject container)
        {
            return ItemContainerGenerator.ItemFromContainer(container);
        }

        private RsViewGroupItemControl? GetSelectedContainer()
        {
            object? selected = SelectedItem;
            int index = SelectedIndex;
            return GetContainer(selected, index);
        }

        private RsViewGroupItemControl? GetTypedContainerFromIndex(int index)
        {
            return ItemContainerGenerator.ContainerFromIndex(index) as RsViewGroupItemControl;
        }

        /// <summary>
        /// Invalid when nothing is selected, when SelectedIndex is past the end, or when the
        /// selected item is among the removed ones (compared by reference).
        /// </summary>
        private bool IsSelectionValid(System.Collections.IList removedItems)
        {
            if (SelectedIndex < 0 || SelectedIndex >= Items.Count)
            {
                return false;
            }

            foreach (object removedItem in removedItems)
            {
                if (removedItem == SelectedItem)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Shows the first visible item's tab again if it was hidden; with no visible item nothing
        /// happens.
        /// </summary>
        private void OnHiddenTabButtonClicked(object sender, RoutedEventArgs e)
        {
            RsViewGroupItemControl? control = GetFirstVisibleItem();
            if (control != null && control.HideTab)
            {
                control.SetCurrentValue(RsViewGroupItemControl.HideTabProperty, false);
            }
        }

        /// <summary>
        /// e.Index is used as the insert position after the removal. The sender must be in Items,
        /// because IndexOf gives -1 otherwise and RemoveAt throws.
        /// </summary>
        private void OnViewGroupItemReordered(RsViewGroupItemControl sender, ViewGroupItemReorderedEventArgs e)
        {
            e.Handled = true;
            _reordering = true;
            try
            {
                int oldIndex = Items.IndexOf(sender);
                Items.RemoveAt(oldIndex);
                Items.Insert(e.Index, sender);
            }
            finally
            {
                // Reset in finally so a failing move cannot leave the overrides disabled.
                _reordering = false;
            }
        }

        /// <summary>
        /// The group becomes Visible as soon as one item is a Visible FrameworkElement, and
        /// Collapsed otherwise. Each call overwrites the group's own Visibility.
        /// </summary>
        private void ResolveVisibility()
        {
            foreach (object item in Items)
            {
                if (item is FrameworkElement element && element.Visibility == Visibility.Visible)
                {
                    this.Visibility = Visibility.Visible;
                    return;
                }
            }
            this.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Copies the selected tab's content, title, templates and tool tip into the group. With no
        /// selection all seven are cleared. With a selection whose container cannot be resolved,
        /// the previous values stay.
        /// </summary>
        private void UpdateContentAndTitleProperties()
        {
            if (this.SelectedIndex < 0)
            {
                _content.SetValue(this, null);
                _contentTemplate.SetValue(this, null);
                _contentTemplateSelector.SetValue(this, null);
                _titleContent.SetValue(this, null);
                _titleContentTemplate.SetValue(this, null);
                _titleContentTemplateSelector.SetValue(this, null);
                _titleToolTip.SetValue(this, null);
            }
            else
            {
                RsViewGroupItemControl selected = GetSelectedContainer();
                if (selected != null)
                {
                    _content.SetValue(this, selected.Content);
                    _titleContent.SetValue(this, selected.TitleContent);

                    FrameworkElement? contentHost = ContentHost;
                    if (contentHost != null)
                    {
                        // The selected tab's content alignments are applied to the host element.
                        contentHost.HorizontalAlignment = selected.HorizontalContentAlignment;
                        contentHost.VerticalAlignment = selected.VerticalContentAlignment;
                    }

                    _contentTemplate.SetValue(this, selected.ContentTemplate);
                    _contentTemplateSelector.SetValue(this, selected.ContentTemplateSelector);
                    _titleContentTemplate.SetValue(this, selected.TitleContentTemplate);
                    _titleContentTemplateSelector.SetValue(this, selected.TitleContentTemplateSelector);
                    _titleToolTip.SetValue(this, selected.TitleToolTip);
                }
            }
        }

        /// <summary>
        /// Precedence is TitleBar when ShowWindowTitleBar is true, then HiddenTabs when the first
        /// Visible item hides its tab, and Normal otherwise. Only the first visible item's HideTab
        /// is checked.
        /// </summary>
        private void UpdateVisualState()
        {
            if (ShowWindowTitleBar)
            {
                VisualState = VisualStates.TitleBar;
                return;
            }

            RsViewGroupItemControl? firstVisibleItem = GetFirstVisibleItem();
            if (firstVisibleItem != null && firstVisibleItem.HideTab)
            {
                VisualState = VisualStates.HiddenTabs;
                return;
            }
            VisualState = VisualStates.Normal;
        }

        #endregion

        /// <summary>
        /// Tracks tabs in most-recently-selected order, newest at index 0, and chooses the next tab
        /// to select.
        /// </summary>
        private class ViewGroupSelection
        {
            #region Fields

            private readonly RsViewGroupControl _group;

            /// <summary>
            /// Holds no duplicates, because Add moves an existing entry to the front.
            /// </summary>
            private readonly List<RsViewGroupItemControl> _history;

            #endregion Fields

            #region Constructors

            public ViewGroupSelection(RsViewGroupControl group)
            {
                _history = new List<RsViewGroupItemControl>();
                _group = group;
            }

            #endregion Constructors

            #region Methods

            /// <summary>
            /// Null is ignored.
            /// </summary>
            public void Add(RsViewGroupItemControl item)
            {
                if (item != null)
                {
                    _history.Remove(item);
                    _history.Insert(0, item);
                }
            }

            /// <summary>
            /// Tries the history first, then a forward scan that wraps and tries each index once,
            /// starting at startIndex + 1.
            /// </summary>
            public RsViewGroupItemControl? GetNextSelection(int startIndex)
            {
                // We first try to select from the history ...
                RsViewGroupItemControl? fromHistory = GetNextSelectionFromHistory();
                if (fromHistory != null)
                {
                    return fromHistory;
                }

                // We then move on to the next items in the group
                if (startIndex > _group.Items.Count)
                {
                    // A start past the end restarts at 0; a start equal to Count wraps on the
                    // first step.
                    startIndex = 0;
                }

                int next = startIndex;
                for (int i = 0; i < _group.Items.Count; i++)
                {
                    next++;

                    // Wraps past the end to 0; the negative branch is reached only for a start
                    // below -1.
                    if (next >= _group.Items.Count)
                    {
                        next = 0;
                    }
                    else if (next < 0)
                    {
                        next = _group.Items.Count - 1;
                    }

                    // Null when no container exists for that index, which CanBeSelected rejects.
                    RsViewGroupItemControl candidate = GetTypedContainerFromIndex(next);
                    if (CanBeSelected(candidate))
                    {
                        return candidate;
                    }
                }
                return null;
            }

            public void Remove(RsViewGroupItemControl item)
            {
                _history.Remove(item);
            }

            /// <summary>
            /// Selectable means a non-null container that is enabled and Visible; Hidden items are
            /// excluded.
            /// </summary>
            private static bool CanBeSelected(RsViewGroupItemControl item)
            {
                if (item == null)
                {
                    return false;
                }
                return item.IsEnabled && item.Visibility == Visibility.Visible;
            }

            private RsViewGroupItemControl? GetNextSelectionFromHistory()
            {
                for (int i = 0; i < _history.Count; i++)
                {
                    RsViewGroupItemControl candidate = _history[i];
                    if (CanBeSelected(candidate))
                    {
                        return candidate;
                    }
                }
                return null;
            }

            private RsViewGroupItemControl? GetTypedContainerFromIndex(int index)
            {
                return _group.ItemContainerGenerator.ContainerFromIndex(index) as RsViewGroupItemControl;
            }
            #endregion Methods
        }

        #region Nested Types

        /// <summary>
        /// Identifies the different visual states of the <see cref="RsViewGroupControl"/>.
        /// </summary>
        public enum VisualStates
        {
            /// <summary>
            /// Tabs are shown and there is no title bar.
            /// </summary>
            Normal,

            /// <summary>
            /// ShowWindowTitleBar is true; this wins over HiddenTabs.
            /// </summary>
            TitleBar,

            /// <summary>
            /// The first visible tab has HideTab set.
            /// </summary>
            HiddenTabs
        }

        #endregion Nested Types
    }
}
