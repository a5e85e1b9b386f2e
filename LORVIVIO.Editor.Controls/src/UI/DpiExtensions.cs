/*
 * Converts coordinates between device pixels and WPF logical units for a visual, using the DPI
 * that VisualTreeHelper reports for it. Each public method reads the DPI fresh on every call and
 * multiplies by a per-axis factor: the device scale for sizes and its reciprocal for points.
 */
namespace LORVIVIO.Editor.UI
{
    using System.Windows;
    using System.Windows.Media;

    public static class DpiExtensions
    {
        public static double GetDpiScale(this Visual visual)
        {
            // Only the horizontal factor is returned, so the vertical DPI is ignored here.
            return VisualTreeHelper.GetDpi(visual).DpiScaleX;
        }

        public static double GetInverseDpiScale(this Visual visual)
        {
            return 1 / GetDpiScale(visual);
        }

        public static Point PointToLogical(this Visual visual, Point point)
        {
            Scale transform = GetToLogicalTransform(visual);
            return new Point(point.X * transform.M11, point.Y * transform.M22);
        }

        public static Size SizeToDevice(this Visual visual, Size size)
        {
            Scale transform = GetToDeviceTransform(visual);
            return new Size(size.Width * transform.M11, size.Height * transform.M22);
        }

        private static Scale GetToDeviceTransform(Visual visual)
        {
            DpiScale dpi = VisualTreeHelper.GetDpi(visual);
            return new Scale(dpi.DpiScaleX, dpi.DpiScaleY);
        }

        private static Scale GetToLogicalTransform(Visual visual)
        {
            DpiScale dpi = VisualTreeHelper.GetDpi(visual);
            // Example: at 144 DPI the scale is 1.5, so device point (150, 300) becomes logical
            // (100, 200).
            return new Scale(1 / dpi.DpiScaleX, 1 / dpi.DpiScaleY);
        }

        private readonly struct Scale
        {
            public Scale(double m11, double m22)
            {
                M11 = m11;
                M22 = m22;
            }

            public double M11 { get; }

            public double M22 { get; }
        }
    }
}
