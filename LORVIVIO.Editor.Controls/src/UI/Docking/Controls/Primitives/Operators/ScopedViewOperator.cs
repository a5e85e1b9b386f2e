using System;
using System.Windows;
using LORVIVIO.Editor.UI.Controls;

namespace LORVIVIO.Editor.UI.Docking.Controls.Primitives.Operators
{
    /// <summary>
    /// Represents an abstract view operator class that adds scoping onto the view to avoid
    /// multiple operations being undertaken at the same time.
    /// </summary>
    internal abstract class ScopedViewOperator : ViewOperator, IDisposable
    {
        #region Fields
        /// <summary>
        /// The scope object that we use to validate when operator work should be done.
        /// </summary>
        private readonly IDisposable _disposable;
        #endregion // Fields

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ScopedViewOperator"/> class.
        /// </summary>
        /// <param name="manager">
        /// The docking manager that this operator works on.
        /// </param>
        protected ScopedViewOperator(RsDockingManager manager)
        {
            Manager = manager;
            // The scope is opened in the constructor, so it lasts from construction until Dispose;
            // creating an operator without disposing it leaves the scope open.
            _disposable = this.Manager.StartScopedViewOperation(this);
        }
        #endregion // Constructors

        #region Properties
        /// <summary>
        /// Gets the manager that is associated with this instance.
        /// </summary>
        protected RsDockingManager Manager { get; }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Disposes the scope and releases the lock that was established upon
        /// construction.
        /// </summary>
        public void Dispose()
        {
            _disposable.Dispose();
        }

        /// <summary>
        /// When overridden in a derived class, defines the behaviour of the operator.
        /// </summary>
        public override void Execute()
        {
            this.ExecuteOverride();
        }

        /// <summary>
        /// Method that contains the actual code of the operator.
        /// </summary>
        protected abstract void ExecuteOverride();

        /// <summary>
        /// Performs the steps required to hide the specified tool window.
        /// </summary>
        /// <param name="toolWindow">
        /// The tool window to hide.
        /// </param>
        protected void HideToolWindow(RsToolWindow toolWindow)
        {
            IViewLocation location = VisualTree.FindView(Manager, toolWindow);
            // An item that is missing or already collapsed makes this a no-op.
            if (location.Item == null || location.Item.Visibility == Visibility.Collapsed)
            {
                return;
            }

            location.Item.Visibility = Visibility.Collapsed;
            // A selected item that is collapsed passes the selection to the next item at its
            // index, or clears it.
            if (location.Item.IsSelected)
            {
                int itemIndex = location.Group.IndexFromContainer(location.Item);
                location.Group.SelectNextItemOrClearSelection(itemIndex);
            }

            // The active view check runs after collapsing, so activation moves away from an item
            // that is no longer shown.
            if (location.Item.View == Manager.InternalActiveView)
            {
                Activator.ActivateFromRemovedView(Manager, location.Group);
            }
        }

        /// <summary>
        /// Performs the steps required to show a view that isn't yet visible.
        /// </summary>
        /// <param name="view">
        /// The view that should be shown.
        /// </param>
        /// <returns>
        /// An object that represents the position this view now occupies in the tree.
        /// </returns>
        protected IViewLocation ShowView(RsDockingView view)
        {
            IViewLocation location = VisualTree.FindView(Manager, view);
            // An existing container is only made visible; it is not moved or reselected.
            if (location.Item != null)
            {
                if (location.Item.Visibility != Visibility.Visible)
                {
                    location.Item.Visibility = Visibility.Visible;
                }

                return location;
            }

            // With no container, the view's resolver picks or creates a group, and the new item is
            // appended and selected there.
            RsViewGroupControl group =
                view.GroupResolver.GetOrCreateViewGroup(Manager, VisualTree.GetGroups(Manager));
            RsViewGroupItemControl item = Manager.Factory.CreateDefaultItemControlForView(view);
            item.Content = Manager.GetContentContainerControl(view);
            item.TitleContent = Manager.GetTitleContainerControl(view);
            item.View = view;
            group.Items.Add(item);
            group.SelectedItem = item;
            return new ViewLocationStruct(group, item);
        }
        #endregion // Methods

        #region Classes
        /// <summary>
        /// An implementation of the <see cref="IViewLocation"/> interface that provides
        /// details on where a view is currently located.
        /// </summary>
        private struct ViewLocationStruct : IViewLocation
        {
            /// <summary>
            /// Initializes a new instance of the
            /// <see cref="ViewLocationStruct"/> struct.
            /// </summary>
            /// <param name="group">
            /// The group that contains the item.
            /// </param>
            /// <param name="item">
            /// The item the view is contained in.
            /// </param>
            public ViewLocationStruct(RsViewGroupControl group, RsViewGroupItemControl item)
            {
                this.Group = group;
                this.Item = item;
            }

            /// <summary>
            /// Gets the group the an item that represents a view points to.
            /// </summary>
            public RsViewGroupControl Group { get; }

            /// <summary>
            /// Gets the view group item that points to the element.
            /// </summary>
            public RsViewGroupItemControl Item { get; }
        }
        #endregion // Classes
    }
}
