using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using LORVIVIO.Editor.UI.Data;

namespace LORVIVIO.Editor.UI.Behaviours
{
    /// <summary>
    /// Represents a behaviour that calls the selected items
    /// <see cref="System.Windows.Controls.VirtualizingStackPanel.BringIndexIntoView"/> method
    /// when the selected item changes.
    /// </summary>
    public class ScrollSelectedItemIntoViewBehaviour : Behaviour<Selector>
    {
        /// <summary>
        /// Initialises a new instance of the
        /// <see cref="LORVIVIO.Editor.UI.Behaviours.ScrollSelectedItemIntoViewBehaviour"/> class.
        /// </summary>
        public ScrollSelectedItemIntoViewBehaviour()
        {
        }

        /// <summary>
        /// Performs the cleanup of the targeted selector.
        /// </summary>
        /// <param name="selector">
        /// The object that the behaviour is being detached from.
        /// </param>
        protected override void CleanupOverride(Selector selector)
        {
            // Must pair with AddValueChanged in InitialiseOverride; property change subscriptions
            // hold the handler until they are removed.
            Selector.SelectedItemProperty.RemoveValueChanged(selector, OnSelectedItemChanged);
        }

        /// <summary>
        /// Performs the initialisation of the targeted selector.
        /// </summary>
        /// <param name="selector">
        /// The object that the behaviour is being attached to.
        /// </param>
        protected override void InitialiseOverride(Selector selector)
        {
            Selector.SelectedItemProperty.AddValueChanged(selector, OnSelectedItemChanged);
        }

        /// <summary>
        /// Brings the selected item into view.
        /// </summary>
        /// <param name="selector">
        /// The selector that contains the selected item.
        /// </param>
        private static void BringItemIntoView(Selector selector)
        {
            // Null when the item has no generated container yet, for example when a virtualising
            // panel has not realised it.
            object container = GetSelectedContainer(selector);
            FrameworkElement element = container as FrameworkElement;
            if (element != null)
            {
                element.BringIntoView();
            }
            else
            {
                // When there is no container, fall back to asking the virtualising items host to
                // realise and scroll to the item's index.
                int index = selector.Items.IndexOf(selector.SelectedItem);
                if (index >= 0)
                {
                    VirtualizingPanel panel =
                        TreeNavigation.GetItemsHost(selector) as VirtualizingPanel;
                    if (panel != null)
                    {
                        // A panel that is not virtualising, or a selected item not in Items (index
                        // -1), scrolls nothing.
                        panel.BringIndexIntoViewPublic(index);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the generated container for the selected item.
        /// </summary>
        /// <param name="selector">
        /// The object to get the currently selected items generated container for.
        /// </param>
        /// <returns>
        /// The generated container for the selected item.
        /// </returns>
        private static object GetSelectedContainer(Selector selector)
        {
            return selector.ItemContainerGenerator.ContainerFromItem(selector.SelectedItem);
        }

        /// <summary>
        /// Called when the selected item has changed for the specified selector.
        /// </summary>
        /// <param name="sender">
        /// The object that sent the event.
        /// </param>
        /// <param name="e">
        /// The event arguments that where sent.
        /// </param>
        private static void OnSelectedItemChanged(object sender, EventArgs e)
        {
            Selector selector = (Selector)sender;
            // Clearing the selection raises this too; there is nothing to scroll to then.
            if (selector.SelectedItem != null)
            {
                ScrollIntoView(selector);
            }
        }

        /// <summary>
        /// Scrolls the selected item into view.
        /// </summary>
        /// <param name="selector">
        /// The object to scroll the item into view for.
        /// </param>
        private static void ScrollIntoView(Selector selector)
        {
            // While containers are still being generated, scrolling now would find no container,
            // so the work is queued.
            if (selector.ItemContainerGenerator.Status
                == GeneratorStatus.ContainersGenerated)
            {
                BringItemIntoView(selector);
            }
            else
            {
                Action<Selector> action = BringItemIntoView;
                // Loaded priority runs after layout and container generation have had a pass, so
                // the container usually exists by then.
                selector.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, action, selector);
            }
        }
    }
}
