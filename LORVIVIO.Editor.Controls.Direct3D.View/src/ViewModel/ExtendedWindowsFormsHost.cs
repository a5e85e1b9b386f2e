namespace LORVIVIO.Editor.Controls.Direct3D.ViewModel
{
    using System.Windows.Forms.Integration;

    /// <summary>
    /// Windows Forms host for the render control; it keeps the hosted control's size in step with
    /// the WPF layout size.
    /// </summary>
    public class ExtendedWindowsFormsHost : WindowsFormsHost
    {
        /// <summary>
        /// Sizes the hosted child to the arranged size.
        /// </summary>
        protected override System.Windows.Size ArrangeOverride(System.Windows.Size finalSize)
        {
            System.Windows.Size size = base.ArrangeOverride(finalSize);
            if (this.Child != null)
                this.Child.Size = new System.Drawing.Size((int)size.Width, (int)size.Height);
            return size;
        }
    } // LORVIVIO.Editor.Controls.Direct3D.ViewModel.ExtendedWindowsFormsHost {Class}
} // LORVIVIO.Editor.Controls.Direct3D.ViewModel {Namespace}
