using System;
using System.Windows;
using System.Windows.Media;
using LORVIVIO.Editor.UI.Native;
using LORVIVIO.Editor.UI.Shell;

namespace LORVIVIO.Editor.UI.Docking.Controls.Primitives
{
    /// <summary>
    /// A window that dragged view groups can be dropped on, with the drop areas it holds.
    /// </summary>
    internal class WindowDropTarget
    {
        #region Fields
        /// <summary>
        /// The window.
        /// </summary>
        private readonly WindowInfo _info;
        #endregion // Fields

        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="WindowDropTarget"/> class.
        /// </summary>
        /// <param name="info">The window.</param>
        /// <param name="areas">The drop areas of the window.</param>
        public WindowDropTarget(WindowInfo info, DropArea[] areas)
        {
            this._info = info ?? throw new ArgumentNullException(nameof(info));
            this.Areas = areas ?? new DropArea[0];
        }
        #endregion // Constructors

        #region Properties
        /// <summary>
        /// Gets the drop areas of the window.
        /// </summary>
        public DropArea[] Areas { get; }

        /// <summary>
        /// Gets the window.
        /// </summary>
        public Window Window => this._info.Window;

        /// <summary>
        /// Gets the bounds of the window in screen pixels.
        /// </summary>
        public RECT ScreenBounds => NativeMethods.GetWindowRect(this._info.Handle);
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Determines whether the window covers the specified screen point.
        /// </summary>
        /// <param name="point">The screen point.</param>
        /// <returns>True when the point lies on the window; otherwise, false.</returns>
        public bool ContainsScreenPoint(in POINT point)
        {
            RECT bounds = this.ScreenBounds;
            return point.X >= bounds.Left && point.X < bounds.Right && point.Y >= bounds.Top && point.Y < bounds.Bottom;
        }

        /// <summary>
        /// Gets the transform from the coordinates of the specified element to those of the
        /// window, which the overlay shares.
        /// </summary>
        /// <param name="element">An element inside the window.</param>
        /// <returns>The transform; identity when the element is not inside the window.</returns>
        public Transform CreateTransform(UIElement element)
        {
            if (element == null || !this._info.Window.IsAncestorOf(element))
            {
                return Transform.Identity;
            }

            return element.TransformToAncestor(this._info.Window) as Transform ?? Transform.Identity;
        }

        /// <summary>
        /// Determines whether this is the window with the specified handle.
        /// </summary>
        /// <param name="handle">The window handle.</param>
        /// <returns>True when the handles are the same; otherwise, false.</returns>
        public bool HasHandle(IntPtr handle)
        {
            return this._info.Handle == handle;
        }

        /// <summary>
        /// Places the window just below the dragged window in the z-order.
        /// </summary>
        /// <param name="draggedHandle">The handle of the dragged window.</param>
        public void UpdateZOrder(IntPtr draggedHandle)
        {
            NativeMethods.SetWindowPos(this._info.Handle, draggedHandle, WindowPosFlags.SWP_NOACTION);
        }
        #endregion // Methods
    } // LORVIVIO.Editor.UI.Docking.Controls.Primitives.WindowDropTarget {Class}
} // LORVIVIO.Editor.UI.Docking.Controls.Primitives {Namespace}
