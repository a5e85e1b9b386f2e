using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using LORVIVIO.Editor.Controls.AttachedDependencyProperties;
using LORVIVIO.Editor.Controls.Helpers;
using LORVIVIO.Editor.Controls.Presenters;
using LORVIVIO.Editor.Controls.Themes;
using LORVIVIO.Editor.View;

namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// Represents a tree-like widget that allows to display content that can flick between flat and
    /// tree representations as well as when virtualisation is on or off.
    /// </summary>
    public class RsTreeListView : RsVirtualisedTreeView
    {
        #region Fields
        /// <summary>
        /// Identifies the <see cref="ExpansionColumnHeader"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ExpansionColumnHeaderProperty;

        /// <summary>
        /// Identifies the <see cref="ExpansionColumnWidth"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ExpansionColumnWidthProperty;

        /// <summary>
        /// Identifies the <see cref="ExpansionContentPath"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ExpansionContentPathProperty;

        /// <summary>
        /// Identifies the <see cref="ExpansionContentTemplateSelector"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ExpansionContentTemplateSelectorProperty;

        /// <summary>
        /// Identifies the <see cref="ExpansionColumnShowText"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ExpansionColumnShowTextProperty;

        /// <summary>
        /// Identifies the <see cref="SelectedTypedItems"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty SelectedTypedItemsProperty;

        /// <summary>
        /// The private columns collection for the <see cref="ActualColumns"/> property.
        /// </summary>
        private GridViewColumnCollection _columns;

        /// <summary>
        /// A reference to the expansion column.
        /// </summary>
        private GridViewColumn _expansionColumn;

        /// <summary>
        /// A reference to the header column for the expansion column.
        /// </summary>
        private GridViewColumnHeader _expansionColumnHeader;

        /// <summary>
        /// The observable collection that this tree-list view wraps.
        /// </summary>
        private ObservableCollection<GridViewColumn> _observableColumns;
        #endregion Fields

        #region Constructors
        /// <summary>
        /// Initializes static members of the <see cref="RsTreeListView"/> class.
        /// </summary>
        static RsTreeListView()
        {
            ExpansionContentPathProperty =
                DependencyProperty.Register(
                "ExpansionContentPath",
                typeof(string),
                typeof(RsTreeListView),
                new PropertyMetadata(
                    null,
                    new PropertyChangedCallback(OnExpansionContentPropertyChanged)));

            // The template selector is bound to this control inside the cell template, so changing
            // it does not rebuild the template. AffectsMeasure makes sure layout is run again.
            ExpansionContentTemplateSelectorProperty =
                ContentControl.ContentTemplateSelectorProperty.AddOwner(
                typeof(RsTreeListView),
                new FrameworkPropertyMetadata(
                    null,
                    FrameworkPropertyMetadataOptions.AffectsMeasure));

            ExpansionColumnShowTextProperty =
                DependencyProperty.Register(
                "ExpansionColumnShowText",
                typeof(bool),
                typeof(RsTreeListView),
                new PropertyMetadata(
                    true,
                    new PropertyChangedCallback(OnExpansionContentPropertyChanged)));

            ExpansionColumnHeaderProperty =
                DependencyProperty.Register(
                "ExpansionColumnHeader",
                typeof(object),
                typeof(RsTreeListView),
                new FrameworkPropertyMetadata(
                    null,
                    new PropertyChangedCallback(OnExpansionColumnHeaderChanged)));

            // The default width is 433 pixels. Only pixel lengths are accepted later.
            ExpansionColumnWidthProperty =
                    DependencyProperty.Register(
                    "ExpansionColumnWidth",
                    typeof(DataGridLength),
                    typeof(RsTreeListView),
                    new FrameworkPropertyMetadata(
                        new DataGridLength(433.0),
                        new PropertyChangedCallback(OnExpansionColumnWidthChanged)));

            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(RsTreeListView),
                new FrameworkPropertyMetadata(typeof(RsTreeListView)));

            SelectedTypedItemsProperty =
                    DependencyProperty.Register(
                    "SelectedTypedItems",
                    typeof(IList),
                    typeof(RsTreeListView),
                    new PropertyMetadata(
                        null,
                        new PropertyChangedCallback(OnSelectedItemsChanged)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RsTreeListView"/> class.
        /// </summary>
        public RsTreeListView()
        {
            // The expansion column is added here, before any caller can add to Columns, so it
            // always sits at index 0 of ActualColumns, ahead of every user column.
            _columns = new GridViewColumnCollection();
            _observableColumns = new ObservableCollection<GridViewColumn>();
            _observableColumns.CollectionChanged += OnColumnsChanged;

            // Header and width are read from the property defaults at construction. Later changes
            // reach the column only through the property-changed callbacks.
            _expansionColumn = new GridViewColumn();
            _expansionColumn.Header = ExpansionColumnHeader;
            _expansionColumn.Width = ExpansionColumnWidth.Value;
            _expansionColumn.CellTemplate = CreateTemplateForExpansionColumn();
            _columns.Add(_expansionColumn);
            // Headers exist only once the template has produced its visual tree, so the expansion
            // header is looked up on Loaded rather than here.
            this.Loaded += new RoutedEventHandler(RsTreeListView_Loaded);
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// Gets the actual columns collection that contains all columns on which the items are
        /// displayed.
        /// </summary>
        public GridViewColumnCollection ActualColumns
        {
            get
            {
                return _columns;
            }
        }

        /// <summary>
        /// Gets the observable collection of columns that have been specified for this
        /// <see cref="RsTreeListView"/>.
        /// </summary>
        public ObservableCollection<GridViewColumn> Columns
        {
            get
            {
                return _observableColumns;
            }
        }

        /// <summary>
        /// Gets or sets the header of the expansion column, if an expansion column is being shown.
        /// </summary>
        public object ExpansionColumnHeader
        {
            get { return GetValue(ExpansionColumnHeaderProperty); }
            set { SetValue(ExpansionColumnHeaderProperty, value); }
        }

        /// <summary>
        /// Gets or sets the width of the expansion column, if an expansion column is being shown.
        /// </summary>
        public DataGridLength ExpansionColumnWidth
        {
            get { return (DataGridLength)GetValue(ExpansionColumnWidthProperty); }
            set { SetValue(ExpansionColumnWidthProperty, value); }
        }

        /// <summary>
        /// Gets or sets the data context path that should be displayed on the expansion column of
        /// this tree-list view.
        /// </summary>
        public string ExpansionContentPath
        {
            get { return (string)GetValue(ExpansionContentPathProperty); }
            set { SetValue(ExpansionContentPathProperty, value); }
        }

        /// <summary>
        /// Gets or sets the strongly typed collection of selected items. This is a dependency
        /// property so the collection can be moved.
        /// </summary>
        public IList SelectedTypedItems
        {
            get { return (IList)GetValue(SelectedTypedItemsProperty); }
            set { SetValue(SelectedTypedItemsProperty, value); }
        }

        /// <summary>
        /// Gets or sets a custom template selector that will provide a template for each tree-node
        /// within this <see cref="RsTreeListView"/>.
        /// </summary>
        public DataTemplateSelector ExpansionContentTemplateSelector
        {
            get { return (DataTemplateSelector)GetValue(ExpansionContentTemplateSelectorProperty); }
            set { SetValue(ExpansionContentTemplateSelectorProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the text inside the expansion column should
        /// be shown.
        /// </summary>
        public bool ExpansionColumnShowText
        {
            get { return (bool)GetValue(ExpansionColumnShowTextProperty); }
            set { SetValue(ExpansionColumnShowTextProperty, value); }
        }
        #endregion Properties

        #region Methods
        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal
        /// processes (such as a rebuilding layout pass) call ApplyTemplate. This simply means that
        /// the method is called just before a UI element displays in an application. For more
        /// information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            ScrollViewer scrollViewer = GetTemplateChild("PART_ScrollViewer") as ScrollViewer;
            if (scrollViewer != null)
            {
                scrollViewer.ScrollChanged += OnScrollViewerChanged;
            }
        }

        /// <summary>
        /// Invoked when the scroll position of the scroll viewer changes, keeping the header row
        /// aligned with the horizontal offset of the content.
        /// </summary>
        /// <param name="sender">
        /// The sender object for who has raised this event.
        /// </param>
        /// <param name="e">
        /// Event data pertaining to this event.
        /// </param>
        private void OnScrollViewerChanged(object sender, ScrollChangedEventArgs e)
        {
            ScrollViewer viewer = ((ScrollViewer)sender);
            // The header presenter is looked up on every scroll event. If the template has no part
            // with this name, scrolling leaves the header where it is.
            GridViewHeaderRowPresenter rowPresenter = GetTemplateChild("PART_HeaderPresenter") as GridViewHeaderRowPresenter;
            if (viewer != null && rowPresenter != null)
            {
                double offset = viewer.HorizontalOffset;
                // The header row sits outside the scrolled content, so it is shifted left by the
                // horizontal offset to stay over its columns. For example, an offset of 120 gives
                // a left margin of -120.
                rowPresenter.Margin = new Thickness(-offset, 0, 0, 0);
            }
        }

        /// <summary>
        /// Called when the selected typed collection changes.
        /// </summary>
        /// <param name="d">
        /// The dependency object that has raised the changed event.
        /// </param>
        /// <param name="e">
        /// The event args for the changed event.
        /// </param>
        private static void OnSelectedItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RsTreeListView treeListView = (d as RsTreeListView);
            if (treeListView == null)
            {
                return;
            }

            // Each change of SelectedTypedItems adds another SelectionChanged handler, and none is
            // removed here. Every handler reads the current property value when it runs, not the
            // list that was set at the time.
            treeListView.SelectionChanged +=
                (object sender, SelectionChangedEventArgs args) =>
                UpdateSelectedItemsFromUI(treeListView);
        }

        /// <summary>
        /// Updates the selected items.
        /// </summary>
        /// <param name="treeListView">
        /// The tree list view to update the selection on.
        /// </param>
        private static void UpdateSelectedItemsFromUI(RsTreeListView treeListView)
        {
            // Nothing is copied when the property is null.
            IList selectedItems = GetSelectedTypedItems(treeListView);
            ISuspendableCollection suspendableSelectedItems = (selectedItems as ISuspendableCollection);
            // Notifications are suspended while the list is rebuilt, so listeners are not told
            // about a Clear followed by one Add per selected row.
            if (suspendableSelectedItems != null)
            {
                using (suspendableSelectedItems.SuspendChangeNotification())
                {
                    UpdateSelectedItemsFromUI(treeListView, selectedItems);
                }
            }
            else if (selectedItems != null)
            {
                UpdateSelectedItemsFromUI(treeListView, selectedItems);
            }
        }

        /// <summary>
        /// Updates the selected items.
        /// </summary>
        /// <param name="treeListView">
        /// The tree list view to update the selection on.
        /// </param>
        /// <param name="selectedItems">
        /// The selected items.
        /// </param>
        private static void UpdateSelectedItemsFromUI(RsTreeListView treeListView, IList selectedItems)
        {
            // The list is always cleared first and then rebuilt from the UI selection, so anything
            // added to it by other code is lost on the next selection change.
            selectedItems.Clear();
            if (treeListView.SelectedItems != null)
            {
                // Every entry in SelectedItems is cast to VirtualisedTreeNode, and an entry of any
                // other type throws here. The node's Item, not the node itself, is what goes into
                // the typed list.
                foreach (VirtualisedTreeNode node in treeListView.SelectedItems)
                {
                    selectedItems.Add(node.Item);
                }
                // The same list instance is assigned back to the property.
                SetSelectedTypedItems(treeListView, selectedItems);
            }
        }

        /// <summary>
        /// Sets the value of the <see cref="SelectedTypedItemsProperty"/> dependency property.
        /// </summary>
        /// <param name="element">
        /// The dependency object whose property value will be updated.
        /// </param>
        /// <param name="value">
        /// The new value of the property.
        /// </param>
        public static void SetSelectedTypedItems(DependencyObject element, IList value)
        {
            element.SetValue(SelectedTypedItemsProperty, value);
        }

        /// <summary>
        /// Gets the value of the <see cref="SelectedTypedItemsProperty"/> dependency property.
        /// </summary>
        /// <param name="element">
        /// The dependency object whose value to return.
        /// </param>
        /// <returns>
        /// The value of the <see cref="SelectedTypedItemsProperty"/> dependency property for the
        /// specified dependency object.
        /// </returns>
        public static IList GetSelectedTypedItems(DependencyObject element)
        {
            return (IList)element.GetValue(SelectedTypedItemsProperty);
        }

        /// <summary>
        /// Returns an empty <see cref="LORVIVIO.Editor.Controls.RsTreeListViewItem"/>.
        /// </summary>
        /// <returns>
        /// A new <see cref="LORVIVIO.Editor.Controls.RsTreeListViewItem"/>.
        /// </returns>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new RsTreeListViewItem();
        }

        /// <summary>
        /// States whether the specified dependency object is a tree-list item.
        /// </summary>
        /// <param name="item">
        /// The dependency object to check.
        /// </param>
        /// <returns>
        /// True if the item is of type <see cref="LORVIVIO.Editor.Controls.RsTreeListViewItem"/>,
        /// otherwise false.
        /// </returns>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is RsTreeListViewItem;
        }

        /// <summary>
        /// Called when the <see cref="ExpansionColumnHeader"/> property value has changed.
        /// </summary>
        /// <param name="s">
        /// The dependency object on which the property has changed value.
        /// </param>
        /// <param name="e">
        /// Information about the change.
        /// </param>
        private static void OnExpansionColumnHeaderChanged(DependencyObject s, DependencyPropertyChangedEventArgs e)
        {
            RsTreeListView treeListView = (s as RsTreeListView);
            if (treeListView == null)
            {
                return;
            }

            // Only the column header is updated. The template does not depend on this value, so it
            // is not rebuilt.
            treeListView._expansionColumn.Header = e.NewValue;
        }

        /// <summary>
        /// Called before the KeyDown event occurs.
        /// </summary>
        /// <param name="e">
        /// The event data.
        /// </param>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Up and Down are handled here so that moving between rows behaves like moving between
            // tab stops. Other keys go straight to the base handler.
            if (e.Key == Key.Down || e.Key == Key.Up)
            {
                Control control = (e.OriginalSource as Control);
                if (control != null)
                {
                    // The index is -1 when the original source is not one of this control's item
                    // containers, and the guard below then skips the custom path.
                    int index = ItemContainerGenerator.IndexFromContainer(control);
                    int newSelection = (e.Key == Key.Down ? index + 1 : index - 1);
                    // This is true when the target row would fall before the first row or after
                    // the last one.
                    bool noNewSelection = newSelection < 0 || newSelection >= ItemContainerGenerator.Items.Count;
                    if (index >= 0 && newSelection >= 0 && newSelection < ItemContainerGenerator.Items.Count)
                    {
                        Control newContainer = (ItemContainerGenerator.ContainerFromIndex(newSelection) as Control);
                        if (newContainer != null)
                        {
                            // The neighbouring container is made a tab stop only while the base
                            // handler runs, so directional navigation can move focus onto it.
                            // ClearValue then removes the local value so the styled or inherited
                            // value applies again. This only works if base.OnKeyDown runs between
                            // these two lines.
                            newContainer.IsTabStop = true;
                            base.OnKeyDown(e);
                            newContainer.ClearValue(IsTabStopProperty);
                            return;
                        }
                    }
                    else if (noNewSelection)
                    {
                        // At the first or last row the key is marked handled, so focus does not
                        // move out of the control.
                        e.Handled = true;
                    }
                }
            }

            base.OnKeyDown(e);
        }

        /// <summary>
        /// Called when the <see cref="ExpansionColumnWidth"/> property value has changed.
        /// </summary>
        /// <param name="s">
        /// The dependency object on which the property has changed value.
        /// </param>
        /// <param name="e">
        /// Information about the change.
        /// </param>
        private static void OnExpansionColumnWidthChanged(DependencyObject s, DependencyPropertyChangedEventArgs e)
        {
            RsTreeListView treeListView = (s as RsTreeListView);
            if (treeListView == null)
            {
                return;
            }

            // A value that is not a DataGridLength falls back to a width of 100.
            if (!(e.NewValue is DataGridLength))
            {
                treeListView._expansionColumn.Width = 100.0;
            }
            else
            {
                DataGridLength dataGridLength = (DataGridLength)e.NewValue;
                // A GridViewColumn width is a plain double, so only pixel lengths can be mapped
                // onto it. Auto, star and other unit types throw.
                if (dataGridLength.UnitType != DataGridLengthUnitType.Pixel)
                {
                    throw new NotSupportedException("Only pixel lengths are currently supported");
                }

                treeListView._expansionColumn.Width = ((DataGridLength)e.NewValue).Value;
            }
        }

        /// <summary>
        /// Invoked when the exposed properties involving the expansion column content change.
        /// </summary>
        /// <param name="s">
        /// The dependency object on which the property has changed value.
        /// </param>
        /// <param name="e">
        /// Information about the change.
        /// </param>
        private static void OnExpansionContentPropertyChanged(DependencyObject s, DependencyPropertyChangedEventArgs e)
        {
            RsTreeListView treeListView = (s as RsTreeListView);
            if (treeListView == null)
            {
                return;
            }

            // The cell template is built from a factory that reads ExpansionColumnShowText and
            // ExpansionContentPath once, when the template is created. A change to either value
            // therefore needs a whole new template.
            treeListView._expansionColumn.CellTemplate = treeListView.CreateTemplateForExpansionColumn();
        }

        /// <summary>
        /// Creates the setter that changes the glyph color within the presenter.
        /// </summary>
        /// <param name="active">
        /// True if the binding should be against the selected text active brush, otherwise; false.
        /// </param>
        /// <returns>
        /// The setter that changes the glyph color within the presenter.
        /// </returns>
        private Setter CreateGlyphBrushSetter(bool active)
        {
            Setter setter = new Setter();
            setter.Property = TreeListItemPresenter.GlyphBrushProperty;
            // The name used as TargetName must match the name given to the presenter element in
            // CreateTreeItemPresenterFactory.
            setter.TargetName = "Presenter";
            object key = ThemeBrushes.ItemTextInactiveSelectedKey;
            if (active)
            {
                key = ThemeBrushes.ItemTextActiveSelectedKey;
            }

            setter.Value = new DynamicResourceExtension(key);
            return setter;
        }

        /// <summary>
        /// Creates the setter that changes the glyph mouse over color within the presenter.
        /// </summary>
        /// <param name="active">
        /// True if the binding should be against the selected text active brush, otherwise;
        /// false.
        /// </param>
        /// <returns>
        /// The setter that changes the glyph mouse over color within the presenter.
        /// </returns>
        private Setter CreateGlyphMouseOverBrushSetter(bool active)
        {
            Setter setter = new Setter();
            setter.Property = TreeListItemPresenter.GlyphMouseOverBrushProperty;
            setter.TargetName = "Presenter";
            // When not active, the mouse-over glyph uses the active-selected background key rather
            // than a text key.
            object key = ThemeBrushes.ItemBackgroundActiveSelectedKey;
            if (active)
            {
                key = ThemeBrushes.ItemTextActiveSelectedKey;
            }

            setter.Value = new DynamicResourceExtension(key);
            return setter;
        }

        /// <summary>
        /// Creates the inactive trigger so that changes to the background when the tree view item
        /// is selected but it doesn't have focus.
        /// </summary>
        /// <returns>
        /// The inactive mode trigger.
        /// </returns>
        private MultiTrigger CreateInactiveTrigger()
        {
            // All three conditions must hold: the row is selected, the selection is not active,
            // and no context menu is open. While a context menu is open the glyphs keep their
            // active colours.
            MultiTrigger trigger = new MultiTrigger();
            Condition isSelectedCondition = new Condition();
            isSelectedCondition.Property = Selector.IsSelectedProperty;
            isSelectedCondition.Value = true;
            trigger.Conditions.Add(isSelectedCondition);
            Condition isTreeviewFocused = new Condition();
            isTreeviewFocused.Property = Selector.IsSelectionActiveProperty;
            isTreeviewFocused.Value = false;
            trigger.Conditions.Add(isTreeviewFocused);

            Condition isMenuOpenCondition = new Condition();
            isMenuOpenCondition.Property = ContextMenuProperties.IsContextMenuOpenProperty;
            isMenuOpenCondition.Value = false;
            trigger.Conditions.Add(isMenuOpenCondition);
            
            // This trigger is added after the selection trigger in the template. When both apply,
            // the later trigger's setters win, so the inactive colours take precedence.
            trigger.Setters.Add(this.CreateGlyphBrushSetter(false));
            trigger.Setters.Add(this.CreateGlyphMouseOverBrushSetter(false));
            return trigger;
        }

        /// <summary>
        /// Creates the tree-item presenter visual tree that is applied to the expansion column.
        /// This is useful as it creates a node visual that can be used to display the string value
        /// of a tree view item node when virtualisation is being used.
        /// </summary>
        /// <returns>
        /// The tree-list item presenter visual tree to use on the expansion column.
        /// </returns>
        private FrameworkElementFactory CreateTreeItemPresenterFactory()
        {
            // The name "Presenter" is what the trigger setters' TargetName and the selection
            // trigger's SourceName refer to, so it must not change.
            FrameworkElementFactory factory =
                new FrameworkElementFactory(typeof(TreeListItemPresenter), "Presenter");
            factory.SetValue(TreeListItemPresenter.NameProperty, "Presenter");
            factory.SetValue(Validation.ErrorTemplateProperty, null);
            factory.SetValue(TreeListItemPresenter.MarginProperty, new Thickness(0, 3, 0, 0));
            factory.SetValue(TreeListItemPresenter.BackgroundProperty, Brushes.Transparent);
            // Plain paths bind against the row's data context, which is the tree node: Depth,
            // IsExpanded and Item. Paths starting with "Item." reach into the wrapped data object.
            factory.SetBinding(
                TreeListItemPresenter.DepthProperty,
                new Binding("Depth"));
            // The binding is two-way so that expanding or collapsing in the presenter updates the
            // node.
            factory.SetBinding(
                TreeListItemPresenter.IsExpandedProperty,
                new Binding("IsExpanded") { Mode = BindingMode.TwoWay });
            factory.SetBinding(
                TreeListItemPresenter.DisplayItemProperty,
                new Binding("Item"));
            factory.SetBinding(
                TreeListItemPresenter.IsSpinAnimationVisibleProperty,
                new Binding("IsSpinAnimationVisible"));
            factory.SetBinding(
                TreeListItemPresenter.ExpandedIconProperty,
                new Binding("Item.ExpandedIcon"));
            factory.SetBinding(
                TreeListItemPresenter.IconProperty,
                new Binding("Item.Icon"));
            factory.SetBinding(
                TreeListItemPresenter.StateIconProperty,
                new Binding("Item.StateIcon"));
            factory.SetBinding(
                TreeListItemPresenter.OverlayIconProperty,
                new Binding("Item.OverlayIcon"));
            factory.SetBinding(
                TreeListItemPresenter.ToolTipContentProperty,
                new Binding("Item.ToolTip"));
            factory.SetBinding(
                TextElement.FontStyleProperty,
                new Binding("Item.FontStyle"));
            factory.SetBinding(
                TextElement.FontWeightProperty,
                new Binding("Item.FontWeight"));
            // When text is hidden, Text is left unbound rather than set to empty. This choice is
            // fixed until the template is rebuilt.
            if (ExpansionColumnShowText)
            {
                factory.SetBinding(
                    TreeListItemPresenter.TextProperty,
                    new Binding("Item.Text"));
            }
            // The relative bindings read state from the row container rather than from the data.
            factory.SetBinding(
                TreeListItemPresenter.GlyphBrushProperty,
                this.CreateRelativeBinding("Foreground"));
            factory.SetBinding(
                TreeListItemPresenter.IsExpandableProperty,
                this.CreateRelativeBinding("IsExpandable"));
            factory.SetBinding(
                TreeListItemPresenter.IsSelectedProperty,
                this.CreateRelativeBinding("IsSelected"));
            factory.SetBinding(
                TreeListItemPresenter.SnapsToDevicePixelsProperty,
                this.CreateRelativeBinding("SnapsToDevicePixels"));
            factory.SetBinding(
                TreeListItemPresenter.UseLayoutRoundingProperty,
                this.CreateRelativeBinding("UseLayoutRounding"));
            // A resource reference lets the brush follow theme changes while the template is in
            // use.
            factory.SetResourceReference(
                TreeListItemPresenter.GlyphMouseOverBrushProperty,
                ThemeBrushes.ItemBackgroundActiveSelectedKey);

            // Content is bound only when a path is given. The path is taken relative to the node
            // data context.
            if (ExpansionContentPath != null)
            {
                factory.SetBinding(
                TreeListItemPresenter.ContentProperty,
                new Binding(ExpansionContentPath) { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            }
            // Binding to this control, rather than copying the value, lets selector changes apply
            // without rebuilding the template.
            factory.SetBinding(
                TreeListItemPresenter.ContentTemplateSelectorProperty,
                new Binding() { Path = new PropertyPath(ExpansionContentTemplateSelectorProperty), Source = this });
            return factory;
        }

        /// <summary>
        /// Creates the binding for the specified property which will point at the owning tree view
        /// item object.
        /// </summary>
        /// <param name="path">
        /// The property path on the tree view item to bind to.
        /// </param>
        /// <returns>
        /// A new relative data binding that points at the owning tree view item object.
        /// </returns>
        private Binding CreateRelativeBinding(string path)
        {
            // An ancestor level of 1 means the nearest RsVirtualisedTreeViewItem above the cell,
            // which is its own row.
            RelativeSource source = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(RsVirtualisedTreeViewItem), 1);
            return new System.Windows.Data.Binding(path) { RelativeSource = source };
        }

        /// <summary>
        /// Creates the trigger that detects when the containing tree view item is selected and
        /// changes the glyph brushes to the active selection colours.
        /// </summary>
        /// <returns>
        /// The selection trigger.
        /// </returns>
        private Trigger CreateSelectionTrigger()
        {
            // The selection trigger reads the presenter's IsSelected, which is itself bound to the
            // row's IsSelected.
            return new Trigger()
            {
                SourceName = "Presenter",
                Property = TreeListItemPresenter.IsSelectedProperty,
                Value = true,
                Setters =
                    {
                        this.CreateGlyphBrushSetter(true),
                        this.CreateGlyphMouseOverBrushSetter(true)
                    }
            };
        }

        /// <summary>
        /// Creates the data template to use in the expansion column.
        /// </summary>
        /// <returns>
        /// A new data template that can be used to display expandable tree-like data.
        /// </returns>
        private DataTemplate CreateTemplateForExpansionColumn()
        {
            // The order of the triggers matters: the inactive trigger comes last so it can
            // override the selection colours.
            return new DataTemplate()
            {
                VisualTree = this.CreateTreeItemPresenterFactory(),
                Triggers =
                    {
                        this.CreateSelectionTrigger(),
                        this.CreateInactiveTrigger()
                    }
            };
        }

        /// <summary>
        /// Called when one of the elements in the <see cref="Columns"/> collection are added,
        /// removed, moved or when the whole collection is cleared.
        /// </summary>
        /// <param name="sender">
        /// The collection that has raised this event.
        /// </param>
        /// <param name="e">
        /// Information about the change event.
        /// </param>
        private void OnColumnsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    {
                        // Columns added to Columns are appended after the expansion column, at the
                        // end of ActualColumns.
                        if (e.NewItems != null)
                        {
                            foreach (GridViewColumn column in e.NewItems)
                            {
                                _columns.Add(column);
                            }
                        }
                    }

                    break;
                // Moves are not mirrored, so the order in ActualColumns can drift away from the
                // order in Columns.
                case NotifyCollectionChangedAction.Move:
                    break;
                case NotifyCollectionChangedAction.Remove:
                    {
                        if (e.OldItems != null)
                        {
                            foreach (GridViewColumn column in e.OldItems)
                            {
                                _columns.Remove(column);
                            }
                        }
                    }

                    break;
                case NotifyCollectionChangedAction.Replace:
                    {
                        if (e.OldItems != null)
                        {
                            foreach (GridViewColumn column in e.OldItems)
                            {
                                _columns.Remove(column);
                            }
                        }

                        if (e.NewItems != null)
                        {
                            foreach (GridViewColumn column in e.NewItems)
                            {
                                _columns.Add(column);
                            }
                        }
                    }

                    break;
                case NotifyCollectionChangedAction.Reset:
                    // Clear empties ActualColumns, and the expansion column is then put back at
                    // index 0.
                    _columns.Clear();
                    _columns.Add(_expansionColumn);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Called when this user control is loaded.
        /// </summary>
        /// <param name="sender">
        /// The sender object for who has raised this event.
        /// </param>
        /// <param name="e">
        /// Event data pertaining to this event.
        /// </param>
        private void RsTreeListView_Loaded(object sender, RoutedEventArgs e)
        {
            // If more than one header refers to the expansion column, the last one found is kept.
            foreach (GridViewColumnHeader header in this.GetVisualDescendents<GridViewColumnHeader>())
            {
                if (header.Column == _expansionColumn)
                {
                    _expansionColumnHeader = header;
                }
            }

            // When no header was found, width changes made by dragging are not tracked.
            if (_expansionColumnHeader != null)
            {
                DependencyPropertyDescriptor property = DependencyPropertyDescriptor.FromProperty(FrameworkElement.ActualWidthProperty, typeof(GridViewColumn));
                if (property != null)
                {
                    property.AddValueChanged(_expansionColumnHeader, this.OnWidthChange);
                }
            }
        }

        /// <summary>
        /// Called when the width of the expansion column header changes.
        /// </summary>
        /// <param name="s">
        /// The object whose width has changed.
        /// </param>
        /// <param name="e">
        /// Event data pertaining to this event.
        /// </param>
        private void OnWidthChange(object s, EventArgs e)
        {
            DataGridLength length = new DataGridLength(_expansionColumnHeader.ActualWidth);
            // SetCurrentValue changes the value without replacing a binding or a local value on
            // ExpansionColumnWidth. The width callback then receives a pixel length, so it accepts
            // it and writes the same width back to the column.
            this.SetCurrentValue(ExpansionColumnWidthProperty, length);
        }
        #endregion Methods
    } // LORVIVIO.Editor.Controls.RsTreeListView {Class} 
} // LORVIVIO.Editor.Controls {Namespace}
