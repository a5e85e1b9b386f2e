using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LORVIVIO.Editor.Controls.Helpers;

namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// Represents a custom changed presenter that contains a presentation of the list
    /// of items in the tag collection.
    /// </summary>
    public class RsTagEditorPresenter : ListBox
    {
        #region Constructors
        /// <summary>
        /// Static constructor to setup the custom style key override.
        /// </summary>
        static RsTagEditorPresenter()
        {
            // Without this override the presenter would use the plain ListBox style, so its
            // template has to be keyed by this type.
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(RsTagEditorPresenter),
                new FrameworkPropertyMetadata(typeof(RsTagEditorPresenter)));
        }

        public RsTagEditorPresenter()
        {
        }
        #endregion

        #region Methods
        /// <summary>
        /// Returns the element that is used to display a given item.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            // Every generated container is an RsTag, so key and delete handling applies to each
            // data item shown.
            return new RsTag();
        }

        /// <summary>
        /// Determines if the specified item is (or is eligible to be) its own container.
        /// </summary>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            // A TextBox placed among the items is kept as its own element rather than wrapped in
            // an RsTag, which keeps the entry box typable inside the list.
            return (item is RsTag || item is TextBox);
        }

        /// <summary>
        /// Called before the MouseWheel event occurs.
        /// </summary>
        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
        {
            // Only a descendant viewer is checked; with none, or with a visible vertical bar, the
            // wheel is left to scroll this list as usual.
            ScrollViewer viewer = this.GetVisualDescendent<ScrollViewer>();
            if (viewer == null || viewer.ComputedVerticalScrollBarVisibility == Visibility.Visible)
            {
                return;
            }

            // Marking the event handled stops this list from consuming the wheel when it has
            // nothing to scroll vertically.
            e.Handled = true;

            UIElement parent = viewer.TemplatedParent as UIElement;
            if(parent != null)
            {
                // A fresh bubbling MouseWheel event is raised from the viewer's templated parent,
                // so outer scroll views receive the delta unchanged.
                MouseWheelEventArgs eventArg =
                    new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
                eventArg.RoutedEvent = MouseWheelEvent;
                eventArg.Source = viewer;
                parent.RaiseEvent(eventArg);
            }
        }
        #endregion
    } // LORVIVIO.Editor.Controls.RsTagEditorPresenter {Class}
} // LORVIVIO.Editor.Controls {Namespace}
