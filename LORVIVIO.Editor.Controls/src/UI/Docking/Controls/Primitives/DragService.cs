using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using LORVIVIO.Editor.UI.Native;
using LORVIVIO.Editor.UI.Shell;

namespace LORVIVIO.Editor.UI.Docking.Controls.Primitives
{
    /// <summary>
    /// Represents the code used to perform docking on a floating tool window
    /// when the window is moved.
    /// </summary>
    internal class DragService
    {
        #region Fields

        /// <summary>
        /// The drop areas that the cursor is currently within.
        /// </summary>
        private readonly List<DropArea> _currentAreaTargets;

        /// <summary>
        /// The handle to the window we are dragging around.
        /// </summary>
        private readonly IntPtr _draggedHandle;

        /// <summary>
        /// The window that is currently being dragged.
        /// </summary>
        private readonly RsDockingFloatingWindow _draggedWindow;

        /// <summary>
        /// The control that is currently being dragged.
        /// </summary>
        private readonly RsViewGroupControl _group;

        /// <summary>
        /// The docking window manager all this code interacts through.
        /// </summary>
        private readonly DockingWindowManager _manager;

        /// <summary>
        /// A fullscreen transparent window that is shared among all geometry windows to put the
        /// visual indicators on for valid drag locations.
        /// </summary>
        private readonly RsDockingOverlayWindow _overlayWindow;

        /// <summary>
        /// A collection of possible drop targets for this given drag operation.
        /// </summary>
        private readonly List<WindowDropTarget> _windowTargets;

        /// <summary>
        /// The current target that the user is hover over.
        /// </summary>
        private IDropTarget _currentDropTarget;

        /// <summary>
        /// The window drop target the mouse is currently hovering over.
        /// </summary>
        private WindowDropTarget _currentWindowTarget;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DragService"/> class.
        /// </summary>
        /// <param name="window">The window that is being dragged.</param>
        /// <param name="group">The view group the window contains.</param>
        /// <param name="manager">The manager the window is contained in.</param>
        public DragService(RsDockingFloatingWindow window, RsViewGroupControl group, DockingWindowManager manager)
        {
            // The drop targets are taken once, at the start of the drag, so windows that are shown
            // or created during the drag are not targets.
            this._group = group;
            this._overlayWindow = new RsDockingOverlayWindow();
            this._draggedWindow = window;
            this._draggedHandle = window.Handle;
            this._manager = manager;
            this._windowTargets = new List<WindowDropTarget>();
            this._currentAreaTargets = new List<DropArea>();

            // Windows are examined in activation order, so a more recently activated window wins
            // where windows overlap.
            WindowInfo[] windows = manager.GetWindows();
            foreach (WindowInfo info in windows)
            {
                // Hidden windows and the window being dragged are skipped, so the dragged window
                // can never be dropped onto itself.
                if (NativeMethods.IsWindowVisible(info.Handle) == false
                    || (info.Handle == this._draggedHandle))
                {
                    continue;
                }

                // The drop areas for each window are built here, once, from that window's layout
                // at the start of the drag.
                this._windowTargets.Add(new WindowDropTarget(info, this.CreateAreas(info)));
            }
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Attempts to docked the control being dragged into the drop target the cursor is above.
        /// </summary>
        public void AttemptDropAndAbort()
        {
            bool droppedWithin = false;
            POINT cursor = NativeMethods.GetCursorPos();
            // Only the first window under the cursor, in target order, is tested; windows beneath
            // it are ignored.
            foreach (WindowDropTarget target in this._windowTargets)
            {
                if (target.ContainsScreenPoint(in cursor))
                {
                    // The window target is refreshed at the final cursor position before dropping,
                    // so the drop uses the target under the cursor on release.
                    this.UpdateWindowTarget(target, cursor);
                    if (this._currentDropTarget != null)
                    {
                        this._currentDropTarget.DoDrop(this._group);
                        droppedWithin = true;
                    }

                    break;
                }
            }

            // The drop target is cleared first, then the window targets, then the overlay is
            // closed; after this the overlay is closed for good and this service cannot be reused.
            this.CleanupDropTarget();
            this.CleanupWindowTargets();
            this.CleanupOverlayWindow();

            // If we didn't drop within a valid target but the control was the last visible one
            // within the geometry window we want to restore back to its original position
            if (!droppedWithin && (this._group.Items.Count == 1))
            {
                RsViewGroupItemControl actualControl;
                if ((actualControl = this._group.Items[0] as RsViewGroupItemControl) != null)
                {
                    RsToolWindow tool = actualControl.View as RsToolWindow;
                    if ((tool != null) && !tool.CanFloat)
                    {
                        this._manager.Manager.Dock(actualControl);
                    }
                }
            }
        }

        /// <summary>
        /// Updates the targets based on the current mouse position.
        /// </summary>
        public void UpdateDragPosition()
        {
            POINT cursor = NativeMethods.GetCursorPos();
            foreach (WindowDropTarget target in this._windowTargets)
            {
                // The first window containing the cursor takes over; the return stops the preview
                // and overlay from being hidden below.
                if (target.ContainsScreenPoint(in cursor))
                {
                    this.UpdateWindowTarget(target, cursor);
                    return;
                }
            }

            // The cursor is outside every target, so any preview is removed and the overlay is
            // hidden but kept for later use.
            this.CleanupDropTarget();
            this.HideOverlayWindow();
        }

        /// <summary>
        /// Cleans up everything in relation to the drag target hit tests.
        /// </summary>
        private void CleanupDropTarget()
        {
            this._currentDropTarget = null;
            this._overlayWindow.HidePreviewGeometry();
        }

        /// <summary>
        /// Cleans up the overlay window by removing all area references and hiding it.
        /// </summary>
        private void CleanupOverlayWindow()
        {
            this._currentWindowTarget = null;
            this._overlayWindow.Close();
        }

        /// <summary>
        /// Cleans up the window targets by deleting all the references.
        /// </summary>
        private void CleanupWindowTargets()
        {
            this._currentWindowTarget = null;
            this._windowTargets.Clear();
        }

        /// <summary>
        /// Creates a drop area for the specified window.
        /// </summary>
        /// <param name="info">The information about the window the area is within.</param>
        /// <param name="area">The area to create.</param>
        /// <returns>The newly created area.</returns>
        private DropArea CreateArea(WindowInfo info, IDropArea area)
        {
            List<IDropTarget> targets = new List<IDropTarget>();
            foreach (IDropTarget target in area.CreateDropTargets(this._group))
            {
                // Targets that reject this group are left out, so an area may end up with no
                // targets at all.
                if (target.CanDropGroup(this._group))
                {
                    targets.Add(target);
                }
            }

            Rect bounds = area.CalculateScreenBounds();
            // Screen bounds are kept for hit testing, and client-relative bounds are kept for
            // drawing on the overlay.
            Rect target2 = this.GetAreaBounds(bounds, info);
            return new DropArea(bounds, target2, new DropTargetCollection(targets));
        }

        /// <summary>
        /// Creates the drop targets for the specified window.
        /// </summary>
        /// <param name="info">The window the areas belong to.</param>
        /// <returns>A collection of drop areas that the areas can be dropped within.</returns>
        private DropArea[] CreateAreas(WindowInfo info)
        {
            IReadOnlyList<IDropArea> areas = this.GetDropAreas(info);
            DropArea[] targets = new DropArea[areas.Count];

            for (int i = 0; i < areas.Count; i++)
            {
                targets[i] = this.CreateArea(info, areas[i]);
            }

            return targets;
        }

        /// <summary>
        /// Gets the bounds to draw in client space.
        /// </summary>
        /// <param name="screenBounds">The screen space bounds.</param>
        /// <param name="info">The information about the window the bounds are within.</param>
        /// <returns>The client area bounds.</returns>
        private Rect GetAreaBounds(Rect screenBounds, WindowInfo info)
        {
            // Screen pixels relative to the window's top-left corner are scaled to
            // device-independent units; for example, at 150% scaling the factor is 1/1.5, so an
            // offset of 300 device pixels becomes 200 units.
            double dpiScale = info.Window.GetInverseDpiScale();
            RECT windowRect = NativeMethods.GetWindowRect(info.Handle);
            return new Rect
            {
                X = (screenBounds.Left - windowRect.Left) * dpiScale,
                Y = (screenBounds.Top - windowRect.Top) * dpiScale,
                Width = screenBounds.Width * dpiScale,
                Height = screenBounds.Height * dpiScale,
            };
        }

        /// <summary>
        /// Gets a collection of drop areas for the specified window.
        /// </summary>
        /// <param name="info">The information about the window the areas are within.</param>
        /// <returns>A collection of drop areas.</returns>
        private IReadOnlyList<IDropArea> GetDropAreas(WindowInfo info)
        {
            // The owner window's drop areas come from the main layout, and any other window's
            // areas come from its own floating layout.
            if (info.Handle == this._manager.OwnerHandle)
            {
                return this._manager.Manager.GetVisibleDropAreas(this._group);
            }

            // This cast assumes that every window in the history other than the owner is a
            // floating window.
            return this._manager.Manager.GetVisibleDropAreas((RsDockingFloatingWindow)info.Window, this._group);
        }

        /// <summary>
        /// Hides the overlay window the drag operation is using from the user.
        /// </summary>
        private void HideOverlayWindow()
        {
            this._overlayWindow.Hide();
        }

        /// <summary>
        /// Makes the specified drop target the target, displaying the preview geometry
        /// for resulting drop.
        /// </summary>
        /// <param name="target">
        /// The IDropTarget representing the target that was hit.
        /// </param>
        private void MakeDropTarget(IDropTarget target)
        {
            if (target == null)
            {
                this._currentDropTarget = null;
                this._overlayWindow.HidePreviewGeometry();
                return;
            }

            this._currentDropTarget = target;
            DropPreview preview = target.CalculatePreviewGeometry(this._group);
            // Null, missing or empty geometry hides the preview instead of showing a stale one.
            if ((preview != null) && (preview.Geometry != null) && !preview.Geometry.IsEmpty())
            {
                UIElement element = preview.Target;
                // The transform maps the preview from the target element's coordinates to the
                // overlay's coordinates for the current window.
                preview.Geometry.Transform = this._currentWindowTarget.CreateTransform(element);
                this._overlayWindow.ShowPreviewGeometry(preview.Geometry);
            }
            else
            {
                this._overlayWindow.HidePreviewGeometry();
            }
        }

        /// <summary>
        /// Makes the specified window target the active target.
        /// </summary>
        /// <param name="target">
        /// The window target that is now the active target.
        /// </param>
        private void MakeWindowTarget(WindowDropTarget target)
        {
            this._currentWindowTarget = target;
            // Area state from the previous window is discarded, and HideAllAreas clears what the
            // overlay shows for it.
            this._currentAreaTargets.Clear();

            // The owner is never brought in front of the dragged window; only floating targets are
            // reordered.
            if (!target.HasHandle(this._manager.OwnerHandle))
            {
                // A reordered window is also moved to the front of the target list, so it wins hit
                // tests while it overlaps other windows.
                this.OrderTarget(target);
            }

            this._overlayWindow.HideAllAreas();
            this._overlayWindow.Attach(target);
        }

        /// <summary>
        /// Moves the specified target to the top of the window order, above the window being
        /// dragged.
        /// </summary>
        /// <param name="target">The target geometry window to order.</param>
        private void OrderTarget(WindowDropTarget target)
        {
            target.UpdateZOrder(this._draggedHandle);
            this._windowTargets.Remove(target);
            this._windowTargets.Insert(0, target);
        }

        /// <summary>
        /// Updates the current targets to display the areas the cursor is within and the drop
        /// target under the cursor.
        /// </summary>
        /// <param name="cursor">The position of the mouse cursor on the screen.</param>
        private void UpdateTargets(POINT cursor)
        {
            foreach (DropArea target in this._currentWindowTarget.Areas)
            {
                if (target.ContainsScreenPoint(in cursor))
                {
                    // An area's show or hide is sent to the overlay only when the cursor enters or
                    // leaves it, not on every mouse move.
                    if (!this._currentAreaTargets.Contains(target))
                    {
                        this._currentAreaTargets.Add(target);
                        this._overlayWindow.ShowArea(target);
                    }
                }
                else if (this._currentAreaTargets.Contains(target))
                {
                    this._currentAreaTargets.Remove(target);
                    this._overlayWindow.HideArea(target);
                }
            }

            // The overlay decides which indicator is under the cursor, and the preview is rebuilt
            // only when that target changes.
            IDropTarget target2 = this._overlayWindow.GetTargetFromScreenPoint(cursor.X, cursor.Y);
            if (target2 != this._currentDropTarget)
            {
                this.MakeDropTarget(target2);
            }
        }

        /// <summary>
        /// Updates the targets based on the current window the cursor is above.
        /// </summary>
        /// <param name="target">The window drop target that the cursor is above.</param>
        /// <param name="cursor">The position of the mouse cursor.</param>
        private void UpdateWindowTarget(WindowDropTarget target, POINT cursor)
        {
            if (this._currentWindowTarget != target)
            {
                this.MakeWindowTarget(target);
            }

            this.UpdateTargets(cursor);
            // The overlay is shown again on every update because UpdateDragPosition may have
            // hidden it.
            this._overlayWindow.Show();
        }

        #endregion Methods
    }
} // LORVIVIO.Editor.UI.Docking.Controls.Primitives
