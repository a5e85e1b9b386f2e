using System.Collections.Generic;
using System.Windows;
using LORVIVIO.Editor.UI.Controls;
using LORVIVIO.Editor.UI.Docking.Controls.Primitives;
using LORVIVIO.Editor.UI.Docking.Layout;

namespace LORVIVIO.Editor.UI.Docking.Controls
{
    /// <summary>
    /// An object that knows how to build a visual tree for the specified layout, using the controls
    /// specified by the view factory, and connecting relevant view and content containers to any
    /// views which already exist and are visible in the specified docking manager.
    /// </summary>
    internal class DockingVisualTreeBuilder
    {
        #region Fields

        /// <summary>
        /// The object that knows how to create the visual tree controls.
        /// </summary>
        private readonly DockingViewFactory _factory;

        /// <summary>
        /// The object that contains details to what is visually displayed and is used to find
        /// existing views to plumb into the newly created visual tree.
        /// </summary>
        private readonly RsDockingManager _manager;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="DockingVisualTreeBuilder"/> class.
        /// </summary>
        /// <param name="manager">
        /// The docking manager to which the created visual tree will be added.
        /// </param>
        /// <param name="factory">
        /// The factory that knows how to create controls for the different layout items.
        /// </param>
        internal DockingVisualTreeBuilder(RsDockingManager manager, DockingViewFactory factory)
        {
            _manager = manager;
            _factory = factory;
            // The set is created once per builder and never cleared, so it accumulates across
            // every build call made on this instance.
            Built = new HashSet<RsDockingView>();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets a collection of the views that have been added after the build command had been
        /// executed.
        /// </summary>
        public HashSet<RsDockingView> Built { get; }

        #endregion

        #region Methods

        public RsAutoHideControl BuildForDockingManager(LayoutItem item)
        {
            if (item == null)
            {
                // A null layout yields no control at all, not an empty auto-hide control.
                return null;
            }

            RsAutoHideControl autoHideControl = _factory.CreateAutoHideControl();
            // The root of a docked layout is always wrapped in an auto-hide control. Floating
            // windows get the bare tree instead.
            autoHideControl.Child = BuildItem(item);
            return autoHideControl;
        }

        public UIElement BuildForFloatingWindow(LayoutItem item)
        {
            if (item == null)
            {
                return null;
            }

            return BuildItem(item);
        }
        #endregion

        #region Build-Specific Methods
        /// <summary>
        /// Builds a containment structure visual tree for the given layout tree structure which
        /// will recursively build into the hierarchy.
        /// </summary>
        /// <param name="layout">
        /// The layout tree structure to build the visual controls from.
        /// </param>
        /// <returns>
        /// A containment structure visual tree that define the docking layout.
        /// </returns>
        private FrameworkElement Build(LayoutGroup layout)
        {
            LayoutGroupChildren children = CreateChildren(layout);
            RsDockGroupControl control = _factory.CreateDockGroupControl();

            // The stored length is attached to the control so the enclosing splitter panel can
            // restore the saved size.
            RsSplitterStackPanel.SetLength(control, layout.Length);
            control.Orientation = layout.Orientation;

            for (int i = 0; i < children.Count; i++)
            {
                control.Items.Add(children[i]);
            }

            // The plain dock group has no selected item. Its visibility is derived from whether
            // any child is visible.
            control.Visibility = children.Visibility;
            return control;
        }

        /// <summary>
        /// Builds a containment structure visual tree for the given layout tree structure which
        /// will recursively build into the hierarchy.
        /// </summary>
        /// <param name="layout">
        /// The layout tree structure to build the visual controls from.
        /// </param>
        /// <returns>
        /// A containment structure visual tree that define the docking layout.
        /// </returns>
        private FrameworkElement Build(LayoutToolWindowGroup layout)
        {
            RsViewGroupControl control = _factory.CreateToolWindowGroupControl();

            RsSplitterStackPanel.SetLength(control, layout.Length);
            Build(control, CreateChildren(layout));
            return control;
        }

        /// <summary>
        /// Builds a containment structure visual tree for the given layout tree structure which
        /// will recursively build into the hierarchy.
        /// </summary>
        /// <param name="layout">
        /// The layout tree structure to build the visual controls from.
        /// </param>
        /// <returns>
        /// A containment structure visual tree that define the docking layout.
        /// </returns>
        private FrameworkElement Build(LayoutDocumentGroup layout)
        {
            RsDocumentGroupControl control = _factory.CreateDocumentGroupControl();

            RsSplitterStackPanel.SetLength(control, layout.Length);
            Build(control, CreateChildren(layout));
            return control;
        }

        /// <summary>
        /// Builds a containment structure visual tree for the given layout tree structure.
        /// </summary>
        /// <param name="bookmark">
        /// The layout tree structure to build the visual controls from.
        /// </param>
        /// <returns>
        /// A containment structure visual tree that define the docking layout.
        /// </returns>
        private FrameworkElement Build(LayoutBookmark bookmark)
        {
            RsViewGroupItemBookmark control = _factory.CreateBookmarkControl();

            control.Priority = bookmark.Priority;
            // The bookmark refers to a view of any type. It is null when no generated view carries
            // this id; no view is created for a bookmark.
            control.View = GetViewFromId(bookmark.Id);

            return control;
        }

        /// <summary>
        /// Builds a containment structure visual tree for the given layout tree structure.
        /// </summary>
        /// <param name="toolWindow">
        /// The layout tree structure to build the visual controls from.
        /// </param>
        /// <returns>
        /// A containment structure visual tree that define the docking layout.
        /// </returns>
        private FrameworkElement Build(LayoutToolWindow toolWindow)
        {
            RsToolWindowGroupItemControl control = _factory.CreateToolWindowGroupItemControl();
            // The lookup matches on both the id and the view type. A generated view with the same
            // id but a different type is not reused, and a new tool window is created instead.
            RsToolWindow window = GetToolWindowFromId(toolWindow.Id);
            bool existing = window != null;
            if (!existing)
            {
                window = new RsToolWindow()
                {
                    LayoutId = toolWindow.Id
                };
            }

            control.Visibility = toolWindow.Visibility;
            control.HideTab = toolWindow.HideTab;
            // Every tab starts unselected. The active tab is set afterwards through the owning
            // group's SelectedItem.
            control.IsSelected = false;
            // Content and title containers come from the manager for both reused and new windows,
            // so a reused pane keeps its existing content.
            control.Content = _manager.GetContentContainerControl(window);
            control.TitleContent = _manager.GetTitleContainerControl(window);
            control.View = window;

            // Only panes that already existed in the docking manager are recorded. Newly created
            // panes are not, so Built lists the views that were reused.
            if (existing)
            {
                Built.Add(window);
            }
            return control;
        }

        /// <summary>
        /// Builds a containment structure visual tree for the given layout tree structure.
        /// </summary>
        /// <param name="document">
        /// The layout tree structure to build the visual controls from.
        /// </param>
        /// <returns>
        /// A containment structure visual tree that define the docking layout.
        /// </returns>
        private FrameworkElement Build(LayoutDocument document)
        {
            RsDocumentGroupItemControl control = _factory.CreateDocumentGroupItemControl();
            // Same rule as for tool windows: only a generated RsDocument with a matching id is
            // reused.
            RsDocument doc = GetDocumentFromId(document.Id);
            bool existing = doc != null;

            if (!existing)
            {
                doc = new RsDocument()
                {
                    LayoutId = document.Id
                };
            }

            // Documents are always visible, regardless of the layout. Tool windows instead take
            // their visibility from the layout item.
            control.Visibility = Visibility.Visible;
            control.HideTab = document.HideTab;
            control.IsSelected = false;
            control.Content = _manager.GetContentContainerControl(doc);
            control.TitleContent = _manager.GetTitleContainerControl(doc);
            control.View = doc;

            // As with tool windows, only reused documents are recorded in Built. Documents created
            // here are not.
            if (existing)
            {
                Built.Add(doc);
            }

            return control;
        }

        /// <summary>
        /// Builds a containment structure visual tree for the given layout tree structure.
        /// </summary>
        /// <param name="group">
        /// The group control that receives the child controls.
        /// </param>
        /// <param name="children">
        /// The child controls to add to the group.
        /// </param>
        private void Build(RsViewGroupControl group, LayoutGroupChildren children)
        {
            for (int i = 0; i < children.Count; i++)
            {
                group.Items.Add(children[i]);
            }

            // This must run after all items are added, because the selected element has to be
            // present in Items already.
            group.SelectedItem = children.SelectedItem;
            group.Visibility = children.Visibility;
        }
        #endregion

        private FrameworkElement BuildItem(LayoutItem item)
        {
            switch (item)
            {
                case LayoutGroup group:
                    return Build(group);
                case LayoutToolWindowGroup twgroup:
                    return Build(twgroup);
                case LayoutDocumentGroup docgroup:
                    return Build(docgroup);
                case LayoutBookmark bookmark:
                    return Build(bookmark);
                case LayoutToolWindow toolwindow:
                    return Build(toolwindow);
                case LayoutDocument document:
                    return Build(document);
                default:
                    break;
            }

            // Unknown layout item types produce null. LayoutGroupChildren.Add ignores null, so
            // such items drop out of the tree instead of leaving empty slots.
            return null;
        }

        private LayoutGroupChildren CreateChildren(LayoutGroup parent)
        {
            return CreateChildrenCore(parent);
        }

        private LayoutGroupChildren CreateChildren(LayoutToolWindowGroup parent)
        {
            return CreateChildrenCore(parent);
        }

        private LayoutGroupChildren CreateChildren(LayoutDocumentGroup parent)
        {
            return CreateChildrenCore(parent);
        }

        private LayoutGroupChildren CreateChildrenCore(LayoutItemParent parent)
        {
            // The array is sized to the layout's child count, which is the upper bound since each
            // child adds at most one element.
            LayoutGroupChildren children = new LayoutGroupChildren(parent.Count);
            FrameworkElement lastSelected = null;
            foreach (LayoutItem child in parent)
            {
                FrameworkElement element = BuildItem(child);
                // When several visible children are marked selected, the last one in layout order
                // wins. Hidden children are never chosen, so a hidden selected tab cannot become
                // the active tab.
                if (child is LayoutViewProxyItem && ((LayoutViewProxyItem)child).IsSelected && element.Visibility == Visibility.Visible)
                {
                    lastSelected = element;
                }
                children.Add(element);
            }

            // If no visible child was marked selected, this stays null and the SelectedItem getter
            // falls back to the last visible child added. An empty or all-hidden group yields
            // null.
            children.SelectedItem = lastSelected;
            return children;
        }

        private RsDocument GetDocumentFromId(string id)
        {
            // The first generated view with a matching id is returned, so ids are expected to be
            // unique among generated views.
            foreach (RsDockingView control in _manager.ViewGenerator.AllGenerated)
            {
                if (control is RsDocument document && control.LayoutId.Equals(id))
                {
                    return document;
                }
            }

            return null;
        }

        private RsToolWindow GetToolWindowFromId(string id)
        {
            foreach (RsDockingView control in _manager.ViewGenerator.AllGenerated)
            {
                if (control is RsToolWindow tool && control.LayoutId.Equals(id))
                {
                    return tool;
                }
            }

            return null;
        }

        private RsDockingView GetViewFromId(string id)
        {
            foreach (RsDockingView control in _manager.ViewGenerator.AllGenerated)
            {
                // Unlike the typed lookups, this one matches any view type.
                if (control.LayoutId.Equals(id))
                {
                    return control;
                }
            }

            return null;
        }

        #region Child Classes
        /// <summary>
        /// Represents a collection of child items for a group control.
        /// </summary>
        private class LayoutGroupChildren
        {
            #region Fields

            /// <summary>
            /// The child controls that belong to the group.
            /// </summary>
            private readonly FrameworkElement[] _children;

            /// <summary>
            /// The last item that has had add called on it and was visible.
            /// </summary>
            private FrameworkElement _lastVisibleItem;

            /// <summary>
            /// Value for the <see cref="SelectedItem"/> property.
            /// </summary>
            private FrameworkElement _selectedItem;
            #endregion

            #region Constructors

            /// <summary>
            /// Initializes a new instance of the <see cref="LayoutGroupChildren"/> class.
            /// </summary>
            /// <param name="count">
            /// The number of items that will be added to this collection.
            /// </param>
            public LayoutGroupChildren(int count)
            {
                this._children = new FrameworkElement[count];
                // A group starts collapsed and becomes visible only when a visible child is added.
                // A group with no children, or only hidden ones, collapses along with its
                // container control.
                this.Visibility = Visibility.Collapsed;
            }
            #endregion

            #region Properties

            /// <summary>
            /// Gets the number of children belonging to this group.
            /// </summary>
            public int Count { get; private set; }

            /// <summary>
            /// Gets a value indicating whether the group contains any items.
            /// </summary>
            public bool IsEmpty
            {
                get { return this.Count == 0; }
            }

            /// <summary>
            /// Gets or sets the item that has been selected inside that item, not the tab
            /// that has be clicked, more just the tab that should be made active inside
            /// the item.
            /// </summary>
            public FrameworkElement SelectedItem
            {
                get
                {
                    if (_selectedItem == null)
                    {
                        // Falls back to the last visible item added when nothing was selected
                        // explicitly, so a group with visible tabs still shows one of them as
                        // active.
                        return _lastVisibleItem;
                    }
                    return _selectedItem;
                }
                set
                {
                    _selectedItem = value;
                }
            }

            /// <summary>
            /// Gets the visibility of this item within the layout.
            /// </summary>
            public Visibility Visibility { get; private set; }
            #endregion

            #region Indexers

            /// <summary>
            /// Gets the child element that belongs to the group at the specified location.
            /// </summary>
            /// <param name="index">
            /// The zero-based index of the item to get from within the group.
            /// </param>
            /// <returns>
            /// The item at the specified index within the group.
            /// </returns>
            public FrameworkElement this[int index]
            {
                get { return _children[index]; }
            }
            #endregion

            #region Methods

            /// <summary>
            /// Adds the specified item to the group.
            /// </summary>
            /// <param name="element">
            /// The item to add to the group.
            /// </param>
            public void Add(FrameworkElement element)
            {
                if (element == null)
                {
                    return;
                }

                // Null elements were skipped above, so Count can end lower than the size the array
                // was created with. The indexer is only meaningful below Count, and callers loop
                // to Count rather than the array length.
                this._children[this.Count++] = element;

                if (element.Visibility == Visibility.Visible)
                {
                    _lastVisibleItem = element;
                    Visibility = Visibility.Visible;
                }
            }
            #endregion
        }
        #endregion
    }
} // LORVIVIO.Editor.UI.Docking.Controls
