// Stands in for SharpDX.Desktop's SharpDX.Windows.RenderControl (SharpDX.Desktop is not served):
// a Windows Forms control whose window handle a swap chain presents into.
using System.Windows.Forms;

namespace SharpDX.Windows
{
    /// <summary>
    /// A control that paints nothing itself, so a Direct3D swap chain on its handle is not drawn over.
    /// </summary>
    public class RenderControl : UserControl
    {
        public RenderControl()
        {
            this.SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.Opaque, true);
            this.UpdateStyles();
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // The swap chain paints the whole client area.
        }
    }
}
