using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using LORVIVIO.Editor.UI.Native;

namespace LORVIVIO.Editor.UI.Controls.Primitives
{
    /// <summary>
    /// Represents the preview popup used to display the original position
    /// of the grip being dragged.
    /// </summary>
    internal class RsSplitterStackPanelGripPreview
    {
        #region Fields
        /// <summary>
        /// The private reference to the <see cref="HwndSource"/> instance that is used to render
        /// the preview popup.
        /// </summary>
        private HwndSource _hwndSource;
        #endregion Fields

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="RsSplitterStackPanelGripPreview"/> class.
        /// </summary>
        public RsSplitterStackPanelGripPreview()
        {
        }
        #endregion Constructors

        #region Methods
        /// <summary>
        /// Hides this preview instance.
        /// </summary>
        public void Hide()
        {
            // Disposing the source destroys the popup window, and clearing the field lets the next
            // Show create a new one.
            if (_hwndSource != null)
            {
                _hwndSource.Dispose();
                _hwndSource = null;
            }
        }

        /// <summary>
        /// Moves this instance to the specified location.
        /// </summary>
        /// <param name="position">
        /// The new location where the top left corner of this preview instance will appear.
        /// </param>
        public void Move(System.Windows.Point position)
        {
            // Moving before Show, or after Hide, does nothing.
            if (_hwndSource == null)
            {
                return;
            }

            // SWP_NOSIZE keeps the size set by Show, and SWP_NOACTIVATE keeps focus in the main
            // window while dragging.
            WindowPosFlags flags =
                WindowPosFlags.SWP_NOACTIVATE | WindowPosFlags.SWP_NOSIZE |
                WindowPosFlags.SWP_NOZORDER | WindowPosFlags.SWP_SHOWWINDOW;

            NativeMethods.SetWindowPos(_hwndSource.Handle, position, flags);
        }

        /// <summary>
        /// Shows this preview instance with reference to the PresentationSource information of
        /// the specified grip.
        /// </summary>
        /// <param name="grip">
        /// The grip instance whose information to use to get the presentation source.
        /// </param>
        public void Show(RsSplitterStackPanelGrip grip)
        {
            // The window is created on first Show and reused afterwards, so its content style is
            // fixed by the grip that was passed on that first call.
            IntPtr hwnd = this.EnsureHwndSource(grip);
            // The position and size are converted to device pixels because SetWindowPos works in
            // screen pixels rather than WPF units.
            Point screenPosition = grip.PointToScreen(new Point(0, 0));
            Size targetSizeInDevice = grip.SizeToDevice(grip.RenderSize);

            WindowPosFlags flags =
                WindowPosFlags.SWP_NOACTIVATE | WindowPosFlags.SWP_NOZORDER | WindowPosFlags.SWP_SHOWWINDOW;

            NativeMethods.SetWindowPos(hwnd, screenPosition, targetSizeInDevice, flags);
        }

        /// <summary>
        /// Gets the current owner for the preview
        /// </summary>
        /// <param name="grip">
        /// The grip instance whose application host we need to get the owner from.
        /// </param>
        /// <returns>
        /// The current owner for the preview.
        /// </returns>
        private static IntPtr GetOwner(RsSplitterStackPanelGrip grip)
        {
            // Gives IntPtr.Zero, meaning the popup has no owner, when the grip is not hosted in an
            // HWND, for example before it is shown.
            if (PresentationSource.FromVisual(grip) is HwndSource hostSource)
            {
                return hostSource.Handle;
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Ensures that this instance has an HWND source to render the content with.
        /// </summary>
        /// <param name="grip">
        /// The grip instance whose style to use as the preview content.
        /// </param>
        /// <returns>
        /// The hwnd value for the instance to display the content.
        /// </returns>
        private IntPtr EnsureHwndSource(RsSplitterStackPanelGrip grip)
        {
            if (_hwndSource != null)
            {
                return _hwndSource.Handle;
            }

            // The window starts at zero size at the origin and is placed and sized by Show.
            HwndSourceParameters parameters =
                new HwndSourceParameters("RsSplitterStackPanelGripPreview")
                {
                    Width = 0,
                    Height = 0,
                    PositionX = 0,
                    PositionY = 0,
                    WindowStyle = unchecked((int)0x88000028),
                    UsesPerPixelOpacity = true,
                    ParentWindow = GetOwner(grip),
                };
            // The preview content is a separate grip styled with PreviewStyle, so it is not the
            // grip being dragged.
            _hwndSource = new HwndSource(parameters)
            {
                SizeToContent = SizeToContent.Manual,
                RootVisual = new RsSplitterStackPanelGrip()
                {
                    Style = grip.PreviewStyle,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                    VerticalAlignment = System.Windows.VerticalAlignment.Stretch,
                },
            };
            return _hwndSource.Handle;
        }
        #endregion Methods
    } // LORVIVIO.Editor.UI.Controls.Primitives.RsSplitterStackPanelGripPreview {Class}
} // LORVIVIO.Editor.UI.Controls.Primitives {Namespace}
