namespace LORVIVIO.Editor.Controls.Dock.Document
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Automation.Peers;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using LORVIVIO.Editor.Controls.Dock.Commands;
    using LORVIVIO.Editor.Controls.Dock.ViewModel;
    using LORVIVIO.Editor.SharedCommands;

    /// <summary>
    /// Represents a tab control that hosts <see cref="RsDocumentItem"/> document tabs.
    /// </summary>
    [TemplatePart(Name = "PART_SelectedContentHost", Type = typeof(ContentPresenter))]
    [TemplatePart(Name = "PART_TabPanel", Type = typeof(RsDocumentTabPanel))]
    public class RsDocumentPane : TabControl
    {
        #region Dependency Properties
        /// <summary>
        /// Defines the <see cref="SelectedContainer"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty SelectedContainerProperty =
            DependencyProperty.Register(
            "SelectedContainer",
            typeof(RsDocumentItem),
            typeof(RsDocumentPane),
            new PropertyMetadata(null));
        #endregion Dependency Properties

        #region Fields
        /// <summary>
        /// The panel that is current used by this instance.
        /// </summary>
        private RsDocumentTabPanel _panel;
        #endregion

        #region Constructors
        /// <summary>
        /// Initialises static members of the <see cref="RsDocumentPane"/> class.
        /// </summary>
        static RsDocumentPane()
        {
            // Without this key the control would use the TabControl style instead of the
            // RsDocumentPane style.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(RsDocumentPane), new FrameworkPropertyMetadata(typeof(RsDocumentPane)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RsDocumentPane"/> class.
        /// </summary>
        public RsDocumentPane()
            : base()
        {
            // Move commands are executed with an item as target and route up to the pane. Each
            // handler reads that item from OriginalSource.
            this.CommandBindings.Add(
                new CommandBinding(
                    DockingCommands.ShiftLeft,
                    this.OnShiftLeft,
                    this.CanShiftLeft));
            this.CommandBindings.Add(
                new CommandBinding(
                    DockingCommands.ShiftRight,
                    this.OnShiftRight,
                    this.CanShiftRight));
            this.CommandBindings.Add(
                new CommandBinding(
                    DockingCommands.MoveItemLeft,
                    this.OnMoveItemLeft,
                    this.CanMoveItemLeft));
            this.CommandBindings.Add(
                new CommandBinding(
                    DockingCommands.MoveItemRight,
                    this.OnMoveItemRight,
                    this.CanMoveItemRight));

            // Each action is given the resolver method rather than a fixed document. The resolver
            // reads SelectedItem every time it runs, so the actions follow the current selection.
            ICommandAction action =
                new UndoDocumentAction(this.ActiveDocumentActionArgs);
            action.AddBinding(SolvitraCommands.Undo, this);

            action = new RedoDocumentAction(this.ActiveDocumentActionArgs);
            action.AddBinding(SolvitraCommands.Redo, this);

            action = new CopyFullPathAction(this.ActiveDocumentActionArgs);
            action.AddBinding(DockingCommands.CopyFullPath, this);

            action = new OpenContainingFolderAction(this.ActiveDocumentActionArgs);
            action.AddBinding(DockingCommands.OpenContainingFolder, this);
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// Gets or sets the container of the child <see cref="IDockingPaneItem.Content"/> that
        /// has been selected as the active document. This is a dependency property.
        /// </summary>
        public RsDocumentItem SelectedContainer
        {
            get { return (RsDocumentItem)this.GetValue(RsDocumentPane.SelectedContainerProperty); }
            set { this.SetValue(RsDocumentPane.SelectedContainerProperty, value); }
        }

        /// <summary>
        /// Gets the panel currently being used by this instance.
        /// </summary>
        internal RsDocumentTabPanel DocumentPanel
        {
            get { return _panel; }
        }
        #endregion Properties

        #region Overriden Methods
        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes
        /// (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate" />.
        /// In simplest terms, this means the method is called just before a UI element displays in an application.
        /// For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The panel part may be missing from the template. Every use of _panel checks it for
            // null.
            _panel = this.GetTemplateChild("PART_TabPanel") as RsDocumentTabPanel;
        }

        /// <summary>
        /// Creates or identifies the element used to display a specified item.
        /// </summary>
        /// <returns>
        /// A new <see cref="TabItem"/>.
        /// </returns>
        protected override DependencyObject GetContainerForItemOverride()
        {
            // Every generated container is an RsDocumentItem, which the command handlers and drag
            // code cast to.
            return new RsDocumentItem();
        }

        /// <summary>
        /// Determines if the specified item is (or is eligible to be) its own container.
        /// </summary>
        /// <param name="item">The item to test.</param>
        /// <returns>
        /// True if the item is (or is eligible to be) its own container; otherwise, false.
        /// </returns>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            // Items added directly as RsDocumentItem are used as their own container. Any other
            // item gets a new RsDocumentItem.
            return item is RsDocumentItem;
        }

        /// <summary>
        /// Is called, if the current Selector.SelectedItem property changes.
        /// </summary>
        /// <param name="e">
        /// Event data for the event.
        /// </param>
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);

            if (_panel != null)
            {
                // Scroll the tab strip so a newly selected tab, even one hidden by overflow, is
                // brought into view.
                _panel.EnsureSelectionIsVisible();
            }
        }
        #endregion

        /// <summary>
        /// Gets the document containing the active document associated with this pane.
        /// </summary>
        private DocumentItem ActiveDocumentActionArgs(CommandData commandData)
        {
            // Bound items are DocumentItem objects themselves. Tabs added directly carry the
            // document in their DataContext. Anything else gives null. commandData is not used.
            DocumentItem docItem = this.SelectedItem as DocumentItem;
            if (docItem == null)
            {
                RsDocumentItem tabItem = this.SelectedItem as RsDocumentItem;
                if (tabItem != null)
                {
                    docItem = tabItem.DataContext as DocumentItem;
                }
            }

            return docItem;
        }

        /// <summary>
        /// Checks to see if the currently selected tab can move left.
        /// </summary>
        private void CanMoveItemLeft(object sender, CanExecuteRoutedEventArgs args)
        {
            // Only a command raised from a document tab can move. A command from any other source
            // is disabled.
            RsDocumentItem container = args.OriginalSource as RsDocumentItem;
            if (container == null)
            {
                args.CanExecute = false;
                return;
            }

            int index = this.Items.IndexOf(container);
            if (index == 0)
            {
                args.CanExecute = false;
            }
            else
            {
                args.CanExecute = true;
            }
        }

        /// <summary>
        /// Checks to see if the currently selected tab can move right.
        /// </summary>
        private void CanMoveItemRight(object sender, CanExecuteRoutedEventArgs args)
        {
            RsDocumentItem container = args.OriginalSource as RsDocumentItem;
            int index = this.Items.IndexOf(container);
            if (container == null || index == this.Items.Count - 1)
            {
                args.CanExecute = false;
            }
            else
            {
                args.CanExecute = true;
            }
        }

        /// <summary>
        /// Checks to see if the items in the tab panel can be shifted in 1 position to the left.
        /// </summary>
        private void CanShiftLeft(object sender, CanExecuteRoutedEventArgs args)
        {
            // Shifting left is offered only while the panel reports tabs hidden before the first
            // visible one.
            if (_panel == null || !_panel.HasHiddenItemsAtStart)
            {
                args.CanExecute = false;
                return;
            }

            args.CanExecute = true;
        }

        /// <summary>
        /// Checks to see if the items in the tab panel can be shifted in 1 position to the right.
        /// </summary>
        private void CanShiftRight(object sender, CanExecuteRoutedEventArgs args)
        {
            // Shifting right is offered only while the panel reports tabs hidden after the last
            // visible one.
            if (_panel == null || !_panel.HasHiddenItemsAtEnd)
            {
                args.CanExecute = false;
                return;
            }

            args.CanExecute = true;
        }

        /// <summary>
        /// Gest the tab item for the currently selected item.
        /// </summary>
        private TabItem GetSelectedTabItem()
        {
            object selectedItem = this.SelectedItem;
            int selectedIndex = this.SelectedIndex;
            if (selectedItem == null)
            {
                return null;
            }

            // Selected item fetch the container, following is the way to fetch the container when the item has been set
            TabItem tabItem = selectedItem as TabItem;
            if (tabItem != null)
            {
                return tabItem;
            }

            // Associated item fetching container, following is the way to fetch the container when the have been added
            tabItem = this.ItemContainerGenerator.ContainerFromIndex(selectedIndex) as TabItem;

            // Following shows an alternative way to fetch the container when items are added via a collection view
            object item = this.ItemContainerGenerator.ItemFromContainer(tabItem);
            // ContainerFromIndex can return a container for a different item when index and item
            // disagree. The item is cross-checked, and the lookup falls back to ContainerFromItem.
            if (tabItem == null || !object.Equals(selectedItem, item))
            {
                // Searching tabitem for the selected item
                tabItem = this.ItemContainerGenerator.ContainerFromItem(selectedItem) as TabItem;
            }

            return tabItem;
        }

        /// <summary>
        /// Closes the document currently selected within this pane.
        /// </summary>
        /// <param name="sender">
        /// The object that raised the event; object sent by the WPF Framework.
        /// </param>
        /// <param name="args">
        /// The event data associated with this event.
        /// </param>
        private void OnCloseItem(object sender, ExecutedRoutedEventArgs args)
        {
            RsDocumentItem container = args.OriginalSource as RsDocumentItem;
            if (container == null)
            {
                return;
            }

            // Closing can be cancelled in two stages. The tab's Closing handlers run first, then
            // the view model's OnClosing with the same args. Either stage can stop the close.
            CancelEventArgs cancelArgs = new CancelEventArgs();
            container.FireClosingEvent(cancelArgs);
            if (cancelArgs.Cancel)
            {
                return;
            }

            IDockingPaneItem pane = container.DataContext as IDockingPaneItem;
            if (pane != null)
            {
                pane.OnClosing(cancelArgs);
            }

            if (cancelArgs.Cancel)
            {
                return;
            }

            // The count is taken first so Closed fires only if an item really left the collection.
            // In bound mode the removal is up to IDockingParent and may not happen.
            int count = this.Items.Count;
            if (this.ItemsSource == null)
            {
                // Without ItemsSource the items are the containers themselves, so the tab is
                // removed directly.
                this.Items.Remove(container);
            }
            else
            {
                // Bound mode with no view model has nothing to hand to the parent, so nothing is
                // removed and Closed is not raised.
                if (pane == null)
                {
                    return;
                }

                IDockingParent parent = this.DataContext as IDockingParent;
                if (parent != null)
                {
                    parent.RemoveItem(pane);
                }
            }

            if (this.Items.Count < count)
            {
                container.FireClosedEvent();
            }
        }

        /// <summary>
        /// Moves the item one index towards the start of the ordered sequence.
        /// </summary>
        /// <param name="sender">
        /// The object that raised the event; object sent by the WPF Framework.
        /// </param>
        /// <param name="args">
        /// The event data associated with this event.
        /// </param>
        private void OnMoveItemLeft(object sender, ExecutedRoutedEventArgs args)
        {
            RsDocumentItem container = args.OriginalSource as RsDocumentItem;
            if (container == null)
            {
                return;
            }

            if (this.ItemsSource == null)
            {
                int index = this.Items.IndexOf(container);
                if (index == -1 || index == 0)
                {
                    return;
                }

                // The left neighbour is taken out and reinserted after this tab, so the moved tab
                // itself never leaves Items. For example, [A,B,C] moving C gives [A,C] and then
                // [A,C,B].
                object item = this.Items[index - 1];
                this.Items.RemoveAt(index - 1);
                this.Items.Insert(index, item);
            }
            else
            {
                // Bound mode: Items holds data objects, so the tab is found by its DataContext and
                // the parent reorders its own collection.
                int index = this.Items.IndexOf(container.DataContext);
                if (index == -1 || index == 0)
                {
                    return;
                }

                IDockingParent parent = this.DataContext as IDockingParent;
                if (parent != null)
                {
                    parent.MoveItemLeft(index);
                }
            }
        }

        /// <summary>
        /// Moves the item further down the ordered sequence by one index.
        /// </summary>
        /// <param name="sender">
        /// The object that raised the event; object sent by the WPF Framework.
        /// </param>
        /// <param name="args">
        /// The event data associated with this event.
        /// </param>
        private void OnMoveItemRight(object sender, ExecutedRoutedEventArgs args)
        {
            RsDocumentItem container = args.OriginalSource as RsDocumentItem;
            if (container == null)
            {
                return;
            }

            if (this.ItemsSource == null)
            {
                int index = this.Items.IndexOf(container);
                if (index == -1 || index == this.Items.Count - 1)
                {
                    return;
                }

                // The right neighbour is taken out and reinserted before this tab. For example,
                // [A,B,C] moving A gives [A,C] and then [B,A,C].
                object item = this.Items[index + 1];
                this.Items.RemoveAt(index + 1);
                this.Items.Insert(index, item);
            }
            else
            {
                int index = this.Items.IndexOf(container.DataContext);
                if (index == -1 || index == this.Items.Count - 1)
                {
                    return;
                }

                IDockingParent parent = this.DataContext as IDockingParent;
                if (parent != null)
                {
                    parent.MoveItemRight(index);
                }
            }
        }

        /// <summary>
        /// Shifts the tab panel selection in 1 position to the left.
        /// </summary>
        /// <param name="sender">
        /// The object that raised the event; object sent by the WPF Framework.
        /// </param>
        /// <param name="args">
        /// The event data associated with this event.
        /// </param>
        private void OnShiftLeft(object sender, ExecutedRoutedEventArgs args)
        {
            if (_panel == null || !_panel.HasHiddenItemsAtStart)
            {
                return;
            }

            // This runs only when the panel reports hidden tabs at the start. Measure is
            // invalidated afterwards so the panel lays out from the new first tab.
            _panel.FirstVisibleTab -= 1;
            _panel.StartPreventerTimer();
            _panel.InvalidateMeasure();
        }

        /// <summary>
        /// Shifts the tab panel selection in 1 position to the right.
        /// </summary>
        /// <param name="sender">
        /// The object that raised the event; object sent by the WPF Framework.
        /// </param>
        /// <param name="args">
        /// The event data associated with this event.
        /// </param>
        private void OnShiftRight(object sender, ExecutedRoutedEventArgs args)
        {
            if (_panel == null || !_panel.HasHiddenItemsAtEnd)
            {
                return;
            }

            // This runs only when the panel reports hidden tabs at the end. Measure is invalidated
            // afterwards so the panel lays out from the new first tab.
            _panel.FirstVisibleTab += 1;
            _panel.StartPreventerTimer();
            _panel.InvalidateMeasure();
        }
    } // LORVIVIO.Editor.Controls.Dock.Document.RsDocumentPane {Class}
} // LORVIVIO.Editor.Controls.Dock.Document {Namespace}
