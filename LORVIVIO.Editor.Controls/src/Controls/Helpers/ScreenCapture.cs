using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace LORVIVIO.Editor.Controls.Helpers
{
    /// <summary>
    /// Takes pictures of windows, for example to attach to a bug.
    /// </summary>
    public static class ScreenCapture
    {
        #region Methods
        /// <summary>
        /// Renders the content of the WPF window with the specified handle into a bitmap at
        /// the window's resolution.
        /// </summary>
        /// <param name="handle">
        /// The handle of the window.
        /// </param>
        /// <returns>
        /// The picture of the window, frozen so any thread may read it.
        /// </returns>
        public static BitmapSource CaptureWindow(IntPtr handle)
        {
            HwndSource source = HwndSource.FromHwnd(handle);
            Visual root = source?.RootVisual;
            if (root == null)
            {
                throw new ArgumentException("The handle is not of a WPF window.", "handle");
            }

            FrameworkElement element = root as FrameworkElement;
            Size size = element != null
                ? new Size(element.ActualWidth, element.ActualHeight)
                : VisualTreeHelper.GetDescendantBounds(root).Size;
            Matrix toDevice = source.CompositionTarget.TransformToDevice;
            int width = Math.Max(1, (int)Math.Ceiling(size.Width * toDevice.M11));
            int height = Math.Max(1, (int)Math.Ceiling(size.Height * toDevice.M22));

            RenderTargetBitmap bitmap = new RenderTargetBitmap(
                width, height, 96.0 * toDevice.M11, 96.0 * toDevice.M22, PixelFormats.Pbgra32);
            bitmap.Render(root);
            bitmap.Freeze();
            return bitmap;
        }
        #endregion // Methods
    } // LORVIVIO.Editor.Controls.Helpers.ScreenCapture {Class}
} // LORVIVIO.Editor.Controls.Helpers {Namespace}
