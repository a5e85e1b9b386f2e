namespace LORVIVIO.Editor.UI.Docking.Controls.Primitives.Operators
{
    /// <summary>
    /// Represents an operator that defines the behaviour when a
    /// <see cref="RsDockingView"/> is added onto a manager object.
    /// </summary>
    internal class ViewAddedOperator : ScopedViewOperator
    {
        #region Fields
        /// <summary>
        /// The <see cref="RsDockingView"/> object that has been added.
        /// </summary>
        private readonly RsDockingView _view;
        #endregion // Fields

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="ViewAddedOperator"/> class.
        /// </summary>
        /// <param name="manager">
        /// The manager which owns the changed tool window.
        /// </param>
        /// <param name="view">
        /// The view object that is being added to the collection.
        /// </param>
        public ViewAddedOperator(RsDockingManager manager, RsDockingView view)
            : base(manager)
        {
            this._view = view;
        }
        #endregion // Constructors

        #region Methods
        /// <summary>
        /// Method that contains the actual code of the operator.
        /// </summary>
        protected override void ExecuteOverride()
        {
            // The lookup is by LayoutId, so a container restored from a saved layout before the
            // view existed is reused and filled in.
            IViewLocation location = VisualTree.FindView(Manager, _view.LayoutId);
            if (location.Item != null)
            {
                location.Item.Content = Manager.GetContentContainerControl(_view);
                location.Item.TitleContent = Manager.GetTitleContainerControl(_view);
                location.Item.View = _view;
                // A restored item that was already active is reactivated now that it has content.
                if (location.Item.IsActive)
                {
                    Activator.Activate(Manager, location.Group);
                }
            }
            else if (Manager.IsLoaded && !(_view is RsToolWindow toolWindow && toolWindow.IsHidden))
            {
                AddView();
            }
        }

        /// <summary>
        /// Performs the steps required to add a new view onto the manager control.
        /// </summary>
        /// <returns>
        /// The view group that the item is added to or null if the add wasn't successful.
        /// </returns>
        private RsViewGroupControl AddView()
        {
            var groups = VisualTree.GetGroups(Manager);
            RsViewGroupControl group = _view.GroupResolver.GetOrCreateViewGroup(Manager, groups);
            // The resolver may return null, in which case the view is not added.
            if (group == null)
            {
                return null;
            }

            this.AddView(group);
            return group;
        }

        /// <summary>
        /// Performs the steps required to add a new view onto the manager control.
        /// </summary>
        /// <param name="group">
        /// The item that the view should be added into.
        /// </param>
        private void AddView(RsViewGroupControl group)
        {
            RsViewGroupItemControl item = Manager.Factory.CreateDefaultItemControlForView(_view);
            item.Content = Manager.GetContentContainerControl(_view);
            item.TitleContent = Manager.GetTitleContainerControl(_view);
            item.View = _view;
            group.Items.Add(item);

            // Have to first check if an item in the group, this is done because an item may
            // already be selected by the layout property.
            if (group.VisibleItemCount == 1)
            {
                group.SelectedItem = item;
            }
        }
        #endregion // Methods
    } // LORVIVIO.Editor.UI.Docking.Controls.Primitives.Operators.ViewAddedOperator {Class}
} // LORVIVIO.Editor.UI.Docking.Controls.Primitives.Operators {Namespace}
