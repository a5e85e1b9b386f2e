using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace LORVIVIO.Editor.UI.Controls
{
    /// <summary>
    /// The base class of the items controls that hold menu items: the menu bar and the
    /// presenters of menu flyouts.
    /// </summary>
    public abstract class RsMenuBase : ItemsControl
    {
        #region Fields
        /// <summary>
        /// The time the mouse rests on an item of a menu flyout before its sub menu opens.
        /// </summary>
        private static readonly TimeSpan HoverOpenDelay = TimeSpan.FromMilliseconds(400);

        /// <summary>
        /// The timer that opens the sub menu of the item the mouse rests on.
        /// </summary>
        private DispatcherTimer _hoverTimer;

        /// <summary>
        /// The item whose sub menu the hover timer opens.
        /// </summary>
        private RsMenuBaseItem _hoverItem;
        #endregion // Fields

        #region Properties
        /// <summary>
        /// Gets a value indicating whether the items are laid out side by side (a menu bar)
        /// rather than one above the other.
        /// </summary>
        protected virtual bool IsHorizontal => false;
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Leaves the menu: closes the flyouts opened from its items and removes the highlight.
        /// </summary>
        public virtual void Exit()
        {
            this.StopHoverTimer();
            this.CloseItemFlyouts(null);
            foreach (RsMenuBaseItem item in this.GetItemContainers())
            {
                item.IsHighlighted = false;
            }
        }

        /// <summary>
        /// Closes the flyouts opened from the items of this menu, except from the given item.
        /// </summary>
        /// <param name="except">The item whose flyout stays open; null for none.</param>
        internal void CloseItemFlyouts(RsMenuBaseItem except)
        {
            foreach (RsMenuBaseItem container in this.GetItemContainers())
            {
                if (!ReferenceEquals(container, except) && container.HasOpenedFlyout())
                {
                    container.CloseFlyout();
                }
            }
        }

        /// <summary>
        /// Called when an item of this menu receives the keyboard focus: it becomes the
        /// highlighted item, and takes over the open sub menu of another item.
        /// </summary>
        /// <param name="item">The item.</param>
        internal void OnItemGotFocus(RsMenuBaseItem item)
        {
            bool subMenuOpen = false;
            foreach (RsMenuBaseItem container in this.GetItemContainers())
            {
                subMenuOpen |= !ReferenceEquals(container, item) && container.HasOpenedFlyout();
            }

            this.Highlight(item);
            if (subMenuOpen)
            {
                this.OpenFlyoutWithoutDelay(item, null);
            }
        }

        /// <summary>
        /// Called when a key is pressed on an item of this menu: the arrow keys along the menu
        /// move between items, the arrow key across it (or enter) opens the sub menu, and escape
        /// leaves the menu.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="e">The key arguments.</param>
        internal void OnItemKeyDown(RsMenuBaseItem item, KeyEventArgs e)
        {
            if (e.Handled)
            {
                return;
            }

            Key previous = this.IsHorizontal ? Key.Left : Key.Up;
            Key next = this.IsHorizontal ? Key.Right : Key.Down;
            Key open = this.IsHorizontal ? Key.Down : Key.Right;
            if (e.Key == previous || e.Key == next)
            {
                e.Handled = this.MoveFocus(item, e.Key == next);
            }
            else if ((e.Key == open || e.Key == Key.Enter) && item.HasFlyout)
            {
                this.OpenFlyoutWithoutDelay(item, new TraversalRequest(FocusNavigationDirection.First));
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                this.Exit();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Called when the mouse enters an item: the item is highlighted; in a menu bar with an
        /// open menu the item's menu opens at once, in a menu flyout after a short rest.
        /// </summary>
        /// <param name="item">The item.</param>
        internal void OnItemMouseEntered(RsMenuBaseItem item)
        {
            this.Highlight(item);
            if (this.IsHorizontal)
            {
                bool subMenuOpen = false;
                foreach (RsMenuBaseItem container in this.GetItemContainers())
                {
                    subMenuOpen |= container.HasOpenedFlyout();
                }

                if (subMenuOpen)
                {
                    this.OpenFlyoutWithoutDelay(item, null);
                }

                return;
            }

            this.StopHoverTimer();
            this._hoverItem = item;
            this._hoverTimer = new DispatcherTimer(HoverOpenDelay, DispatcherPriority.Normal, this.OnHoverTimerTick, this.Dispatcher);
            this._hoverTimer.Start();
        }

        /// <summary>
        /// Called when the mouse leaves an item: a pending sub menu opening is cancelled and the
        /// highlight goes unless the item's sub menu is open.
        /// </summary>
        /// <param name="item">The item.</param>
        internal void OnItemMouseLeft(RsMenuBaseItem item)
        {
            if (ReferenceEquals(this._hoverItem, item))
            {
                this.StopHoverTimer();
            }

            if (!item.HasOpenedFlyout() && !item.IsKeyboardFocusWithin)
            {
                item.IsHighlighted = false;
            }
        }

        /// <summary>
        /// Opens the sub menu of the item at once, closing the others.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="focusRequest">Where the focus goes in the sub menu; null leaves it.</param>
        internal void OpenFlyoutWithoutDelay(RsMenuBaseItem item, TraversalRequest focusRequest)
        {
            this.StopHoverTimer();
            this.CloseItemFlyouts(item);
            this.Highlight(item);
            if (focusRequest == null)
            {
                item.OpenFlyout();
            }
            else
            {
                item.OpenFlyout(focusRequest);
            }
        }

        private IEnumerable<RsMenuBaseItem> GetItemContainers()
        {
            foreach (object item in this.Items)
            {
                RsMenuBaseItem container = item as RsMenuBaseItem
                    ?? this.ItemContainerGenerator.ContainerFromItem(item) as RsMenuBaseItem;
                if (container != null)
                {
                    yield return container;
                }
            }
        }

        private void Highlight(RsMenuBaseItem item)
        {
            foreach (RsMenuBaseItem container in this.GetItemContainers())
            {
                container.IsHighlighted = ReferenceEquals(container, item);
            }
        }

        private bool MoveFocus(RsMenuBaseItem item, bool forward)
        {
            List<RsMenuBaseItem> items = new List<RsMenuBaseItem>(this.GetItemContainers());
            int index = items.IndexOf(item);
            for (int step = 1; step <= items.Count; step++)
            {
                int candidate = (((index + (forward ? step : -step)) % items.Count) + items.Count) % items.Count;
                RsMenuBaseItem target = items[candidate];
                if (target.Focusable && target.IsEnabled && target.IsVisible && target.Focus())
                {
                    return true;
                }
            }

            return false;
        }

        private void OnHoverTimerTick(object sender, EventArgs e)
        {
            RsMenuBaseItem item = this._hoverItem;
            this.StopHoverTimer();
            if (item != null && item.IsMouseOver)
            {
                this.CloseItemFlyouts(item);
                if (item.HasFlyout)
                {
                    item.OpenFlyout();
                }
            }
        }

        private void StopHoverTimer()
        {
            this._hoverTimer?.Stop();
            this._hoverTimer = null;
            this._hoverItem = null;
        }
        #endregion // Methods
    } // LORVIVIO.Editor.UI.Controls.RsMenuBase {Class}

    /// <summary>
    /// The bar of top-level menus at the top of a window.
    /// </summary>
    public class RsMenuBar : RsMenuBase
    {
        #region Properties
        /// <inheritdoc />
        protected override bool IsHorizontal => true;
        #endregion // Properties

        #region Constructors
        /// <summary>
        /// Initialises static members of the <see cref="RsMenuBar"/> class.
        /// </summary>
        static RsMenuBar()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RsMenuBar), new FrameworkPropertyMetadata(typeof(RsMenuBar)));
        }
        #endregion // Constructors

        #region Methods
        /// <summary>
        /// Leaves the menu bar: closes any open menu and gives the keyboard focus back to the
        /// window.
        /// </summary>
        public override void Exit()
        {
            base.Exit();
            if (this.IsKeyboardFocusWithin)
            {
                Window window = Window.GetWindow(this);
                if (window != null)
                {
                    System.Windows.Input.Keyboard.Focus(window);
                }
            }
        }
        #endregion // Methods
    } // LORVIVIO.Editor.UI.Controls.RsMenuBar {Class}
} // LORVIVIO.Editor.UI.Controls {Namespace}
