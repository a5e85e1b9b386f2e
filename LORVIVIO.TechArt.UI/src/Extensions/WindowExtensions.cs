using System.Windows;

namespace LORVIVIO.TechArt.UI.Extensions
{
    /// <summary>
    /// Extension methods for WPF windows.
    /// </summary>
    public static class WindowExtensions
    {
        /// <summary>
        /// Moves the window to the middle of the primary screen's work area.
        /// </summary>
        public static void CenterToPrimaryScreen(this Window window)
        {
            Rect workArea = SystemParameters.WorkArea;
            double width = double.IsNaN(window.ActualWidth) || window.ActualWidth <= 0 ? window.Width : window.ActualWidth;
            double height = double.IsNaN(window.ActualHeight) || window.ActualHeight <= 0 ? window.Height : window.ActualHeight;
            window.Left = workArea.Left + ((workArea.Width - (double.IsNaN(width) ? 0 : width)) / 2.0);
            window.Top = workArea.Top + ((workArea.Height - (double.IsNaN(height) ? 0 : height)) / 2.0);
        }
    }
}
