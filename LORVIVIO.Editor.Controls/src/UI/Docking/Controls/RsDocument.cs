/*
 * RsDocument is a docking view that can never be hidden or bookmarked, and its nested resolver
 * decides which document group a document lands in. The resolver first tries the most recently
 * activated document group in the manager's activation history. If there is none, it takes the
 * first document group among the supplied groups. Failing both, it creates a document group and
 * grafts it into the manager's root layout.
 */
using System.Windows;
using System.Windows.Controls;
using LORVIVIO.Editor.UI.Controls;
using LORVIVIO.Editor.UI.Docking.Controls.Primitives;

namespace LORVIVIO.Editor.UI.Docking.Controls
{
    /// <summary>
    /// Represents a document within a docking view.
    /// </summary>
    public class RsDocument : RsDockingView
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="RsDocument"/> class.
        /// </summary>
        public RsDocument()
        {
            // GroupResolver is get-only, so this constructor is the only place it can be set; each
            // document gets its own resolver.
            this.GroupResolver = new GroupResolverImpl(this);
        }
        #endregion Constructors

        #region Properties
        internal override bool CanHide
        {
            get { return false; }
        }

        internal override DockingViewGroupResolver GroupResolver { get; }

        internal override bool SupportsBookmarking
        {
            get { return false; }
        }
        #endregion Properties

        #region Overrides

        /// <summary>
        /// Freezable cloning creates the new object through this override, so returning RsDocument
        /// keeps clones as documents and runs the constructor that installs their resolver.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new RsDocument();
        }
        #endregion Overrides

        #region Nested Types
        private class GroupResolverImpl : DockingViewGroupResolver
        {
            private readonly RsDockingView _view;

            public GroupResolverImpl(RsDockingView view)
            {
                _view = view;
            }

            /// <summary>
            /// The search stops at the first match, so the order of the activation history and of
            /// the groups decides the result; only the final fallback changes the layout.
            /// </summary>
            public override RsViewGroupControl GetOrCreateViewGroup(
                RsDockingManager manager,
                System.Collections.Generic.IEnumerable<RsViewGroupControl> groups)
            {
                // Firstly attempt to find the last activated document group.
                foreach (RsViewGroupItemControl item in manager.ActivationHistory)
                {
                    // GroupFromItem can yield a non-document group, and the as cast turns it into
                    // null, so such items are skipped.
                    RsDocumentGroupControl group = RsViewGroupControl.GroupFromItem(item) as RsDocumentGroupControl;
                    if (group != null)
                    {
                        return group;
                    }
                }

                // Failing that attempt to find any document group control.
                foreach (RsViewGroupControl group in groups)
                {
                    RsDocumentGroupControl documentGroup = group as RsDocumentGroupControl;
                    if (documentGroup != null)
                    {
                        return documentGroup;
                    }
                }

                // Finally just create a new group.
                RsDocumentGroupControl newGroup = manager.Factory.CreateDocumentGroupControl();
                // An empty root simply takes the new group as its whole content.
                RsAutoHideControl visualChild = manager.VisualChild;
                if (visualChild.Child == null)
                {
                    visualChild.Child = newGroup;
                }
                else
                {
                    RsDockGroupControl dockGroup = visualChild.Child as RsDockGroupControl;
                    if (dockGroup != null)
                    {
                        // Items that are not FrameworkElements are skipped here instead of causing
                        // an invalid cast, which is what VisibleItemCount would do.
                        int visibleCount = 0;
                        foreach (object item in dockGroup.Items)
                        {
                            FrameworkElement element = item as FrameworkElement;
                            if (element != null && element.Visibility == Visibility.Visible)
                            {
                                ++visibleCount;
                            }
                        }

                        // The new group goes just after the middle visible child. Example: 5
                        // visible children give ceil(2.5) = 3, so it is inserted after the third
                        // visible one; 4 give 2, after the second. With no visible children the
                        // index starts at 0, never hits 0 after decrementing, so the group is
                        // appended instead.
                        int index = (int)System.Math.Ceiling(visibleCount / 2.0);
                        for (int i = 0; i < dockGroup.Items.Count; ++i)
                        {
                            FrameworkElement element = dockGroup.Items[i] as FrameworkElement;
                            if (element != null && element.Visibility == Visibility.Visible)
                            {
                                --index;
                                if (index == 0)
                                {
                                    dockGroup.Items.Insert(i + 1, newGroup);
                                    break;
                                }
                            }
                        }

                        if (visibleCount == 0)
                        {
                            dockGroup.Items.Add(newGroup);
                        }
                    }
                    else
                    {
                        // The root holds a single element that is not a dock group, so it is
                        // wrapped together with the new group in a horizontal dock group.
                        dockGroup = manager.Factory.CreateDockGroupControl();
                        dockGroup.Orientation = Orientation.Horizontal;
                        UIElement child = visualChild.Child;
                        // The old child is detached from the root before it is added to the dock
                        // group, because a WPF element can have only one visual parent.
                        visualChild.Child = dockGroup;
                        // Both panes get the same UnitFill length, so neither keeps a size left
                        // over from its old position.
                        RsSplitterStackPanel.SetLength(child, SplitterStackPanelLength.UnitFill);
                        RsSplitterStackPanel.SetLength(newGroup, SplitterStackPanelLength.UnitFill);
                        dockGroup.Items.Add(child);
                        dockGroup.Items.Add(newGroup);
                    }
                }

                // In every branch the caller gets the freshly created group, and it is already
                // attached to the layout.
                return newGroup;
            }
        }
        #endregion Nested Types
    } // LORVIVIO.Editor.UI.Docking.Controls.RsDocument {Class}
}
