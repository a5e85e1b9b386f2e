using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using LORVIVIO.Editor.UI.Native;

namespace LORVIVIO.Editor.UI.Controls.Primitives
{
    /// <summary>
    /// Represents a object that can be used to show the default titles bar context menu. This
    /// class cannot be inherited.
    /// </summary>
    public static class WindowSystemMenu
    {
        #region Constants
        /// <summary>
        /// The menu index for the close menu item.
        /// </summary>
        private const uint CloseMenuItem = 0xF060;

        /// <summary>
        /// The menu index for the maximize menu item.
        /// </summary>
        private const uint MaximizeMenuItem = 0xF030;

        /// <summary>
        /// The menu index for the minimize menu item.
        /// </summary>
        private const uint MinimizeMenuItem = 0xF020;

        /// <summary>
        /// The menu index for the move menu item.
        /// </summary>
        private const uint MoveMenuItem = 0xF010;

        /// <summary>
        /// The menu index for the restore menu item.
        /// </summary>
        private const uint RestoreMenuItem = 0xF120;

        /// <summary>
        /// The menu index for the size menu item.
        /// </summary>
        private const uint SizeMenuItem = 0xF000;

        /// <summary>
        /// The window message used to post a system command.
        /// </summary>
        private const uint SystemCommandMessage = 0x0112;
        #endregion

        /// <summary>
        /// Shows a context menu for the given window handle at the given position about to relative
        /// to the given element. The user can select the menu item from there.
        /// </summary>
        /// <param name="handle">
        /// The handle of the window for which the context menu should be shown.
        /// </param>
        /// <param name="element">
        /// The element that will be used to relative the given point to.
        /// </param>
        /// <param name="point">
        /// The position about where the menu should be shown (relative to the given element).
        /// </param>
        public static void Show(IntPtr handle, UIElement element, Point point)
        {
            // A point outside the element's rendered bounds means no menu is shown. This includes
            // negative coordinates.
            if (handle == IntPtr.Zero || element == null || !IsPointInsideElement(element, point))
            {
                return;
            }

            // WS_VISIBLE is removed while the menu items are changed, and restored only if it was
            // actually set before.
            bool isVisible = ModifyStyle(handle, WindowStyles.WS_VISIBLE, WindowStyles.WS_NONE);
            IntPtr menu = GetAndSetupMenu(handle);
            if (isVisible)
            {
                 ModifyStyle(handle, WindowStyles.WS_NONE, WindowStyles.WS_VISIBLE);
            }

            Point screenPoint = element.PointToScreen(point);
            int selection = ShowMenu(screenPoint, menu, handle);
            HandleSelection(selection, handle);
        }

        /// <summary>
        /// Gets the menu for the system-level menu of the window with the given handle and sets
        /// its state to match the state of the window.
        /// </summary>
        /// <param name="handle">
        /// The pointer to the window for which the menu is wanted.
        /// </param>
        /// <returns>
        /// A pointer to the menu that can be used to show the default title bar context menu.
        /// </returns>
        private static IntPtr GetAndSetupMenu(IntPtr handle)
        {
            WindowStyles style = NativeMethods.GetWindowStyle(handle);
            bool isZoomed = NativeMethods.IsZoomed(handle);
            Dictionary<uint, bool> states = new Dictionary<uint, bool>();
            // The close item follows the window's own close state, not a style bit.
            states[CloseMenuItem] = NativeMethods.IsCloseEnabled(handle);
            // When the window is maximized, Maximize is disabled and Restore is enabled in its
            // place. Move and Size are disabled too.
            states[MaximizeMenuItem] = !isZoomed && style.HasFlag(WindowStyles.WS_MAXIMIZEBOX);
            states[MinimizeMenuItem] = style.HasFlag(WindowStyles.WS_GROUP);
            states[RestoreMenuItem] = isZoomed && style.HasFlag(WindowStyles.WS_MAXIMIZEBOX);
            states[MoveMenuItem] = !isZoomed;
            states[SizeMenuItem] = !isZoomed && style.HasFlag(WindowStyles.WS_SIZEBOX);

            IntPtr menu = NativeMethods.GetSystemMenu(handle);
            // Close is made the default (bold) item before the enabled states are applied.
            SetDefaultMenuItem(handle);
            foreach (KeyValuePair<uint, bool> item in states)
            {
                SetState(menu, item.Key, item.Value);
            }

            return menu;
        }

        /// <summary>
        /// Handles the user selecting a menu item.
        /// </summary>
        /// <param name="selection">
        /// The item selected from the menu.
        /// </param>
        /// <param name="handle">
        /// The handle that will be posted the change message if neccessary.
        /// </param>
        private static void HandleSelection(int selection, IntPtr handle)
        {
            // Zero means the menu was dismissed without a choice, so nothing is posted.
            if (selection == 0)
            {
                return;
            }

            // The chosen menu identifier is posted back as a system command. Posting it lets the
            // menu finish its tracking before the command runs.
            IntPtr wParam = new IntPtr(selection);
            NativeMethods.PostMessage(
                handle,
                SystemCommandMessage,
                wParam,
                IntPtr.Zero);
        }

        /// <summary>
        /// Tests if the given point is within the rendered area of the specified element.
        /// </summary>
        /// <param name="element">
        /// The element that defines the rendered area to check.
        /// </param>
        /// <param name="point">
        /// The point that defines where this titles context menu should be shown.
        /// </param>
        /// <returns>
        /// True if the point is inside the rendered area; otherwise false.
        /// </returns>
        private static bool IsPointInsideElement(UIElement element, Point point)
        {
            // The edges count as inside. A point exactly at Width or Height still passes.
            if (point.X < 0 || point.X > element.RenderSize.Width)
            {
                return false;
            }

            if (point.Y < 0 || point.Y > element.RenderSize.Height)
            {
                return false;
            }

            return true;
        }

        private static bool ModifyStyle(
            IntPtr handle,
            WindowStyles styleToRemove,
            WindowStyles styleToAdd)
        {
            WindowStyles currentStyle = NativeMethods.GetWindowStyle(handle);
            // Returns false when the style would not change. Show uses this to tell whether the
            // window was visible.
            WindowStyles toApply = (currentStyle & ~styleToRemove) | styleToAdd;
            if (toApply == currentStyle)
            {
                return false;
            }

            NativeMethods.SetWindowStyle(handle, toApply);
            return true;
        }

        /// <summary>
        /// Sets the menu item for the close command to be the default menu item.
        /// </summary>
        /// <param name="handle">
        /// A pointer to the window that owns the menu.
        /// </param>
        private static void SetDefaultMenuItem(IntPtr handle)
        {
            IntPtr menu = NativeMethods.GetSystemMenu(handle);
            NativeMethods.SetMenuDefaultItem(menu, CloseMenuItem);
        }

        /// <summary>
        /// Sets the enabled state of the specified menu item.
        /// </summary>
        /// <param name="menu">
        /// The menu that contains the target menu item.
        /// </param>
        /// <param name="index">
        /// The menu item to be modified.
        /// </param>
        /// <param name="enabled">
        /// A value indicating the new state of the item.
        /// </param>
        private static void SetState(IntPtr menu, uint index, bool enabled)
        {
            if (enabled)
            {
                NativeMethods.EnableMenuItem(menu, index);
            }
            else
            {
                NativeMethods.DisableMenuItem(menu, index);
            }
        }

        /// <summary>
        /// Shows the menu with the given pointer to the window that owns it.
        /// </summary>
        /// <param name="screenPoint">
        /// The point in screen space where the menu should be shown.
        /// </param>
        /// <param name="menu">
        /// A pointer to the menu to be shown.
        /// </param>
        /// <param name="handle">
        /// A pointer to the window that owns the menu.
        /// </param>
        /// <returns>
        /// The identifier of the selected menu item; otherwise 0 if no menu item was selected.
        /// </returns>
        private static int ShowMenu(Point screenPoint, IntPtr menu, IntPtr handle)
        {
            int alignment = NativeMethods.GetMenuDropAlignment();

            TrackPopupMenuFlags flags = TrackPopupMenuFlags.TPM_BASE;
            // A drop alignment of zero means menus open rightwards. Any other value right-aligns
            // the menu on the point.
            if (alignment == 0)
            {
                flags |= TrackPopupMenuFlags.TPM_HORIZONTAL;
            }
            else
            {
                flags |= TrackPopupMenuFlags.TPM_RIGHTALIGN;
            }

            return ShowMenu(screenPoint, menu, flags, handle);
        }

        /// <summary>
        /// Shows the menu with the given pointer to the window that owns it with the given display
        /// flags.
        /// </summary>
        /// <param name="screenPoint">
        /// The point in screen space where the menu should be shown.
        /// </param>
        /// <param name="menu">
        /// A pointer to the menu to be shown.
        /// </param>
        /// <param name="flags">
        /// The flags with which to position the menu on the screen.
        /// </param>
        /// <param name="handle">
        /// A pointer to the window that owns the menu.
        /// </param>
        /// <returns>
        /// The identifier of the selected menu item; otherwise 0 if no menu item was selected.
        /// </returns>
        private static int ShowMenu(
            Point screenPoint,
            IntPtr menu,
            TrackPopupMenuFlags flags,
            IntPtr handle)
        {
            // The screen coordinates are truncated towards zero to whole pixels for the native
            // call.
            int x = (int)screenPoint.X;
            int y = (int)screenPoint.Y;
            return NativeMethods.TrackPopupMenuEx(menu, flags, x, y, handle);
        }
    } // LORVIVIO.Editor.UI.Controls.Primitives.WindowSystemMenu {Class}
} // LORVIVIO.Editor.UI.Controls.Primitives {Namespace}
