using System.Windows;
using LORVIVIO.Interop.Microsoft.Windows;

namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// Defines the members required for an element that takes part in the non-client area hit testing.
    /// </summary>
    internal interface INonClientArea
    {
        /// <summary>
        /// Determines which part of the non-client area lies at the specified point.
        /// </summary>
        /// <param name="point">
        /// The point to test.
        /// </param>
        /// <returns>
        /// The result of the hit test.
        /// </returns>
        NcHitTestResult HitTest(Point point);
    } // LORVIVIO.Editor.Controls.INonClientArea {Interface}
} // LORVIVIO.Editor.Controls {Namespace}
