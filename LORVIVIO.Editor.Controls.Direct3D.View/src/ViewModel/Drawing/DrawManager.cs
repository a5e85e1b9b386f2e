namespace LORVIVIO.Editor.Controls.Direct3D.ViewModel.Drawing
{
    using D3D11 = SharpDX.Direct3D11;

    /// <summary>
    /// Gives the render callbacks of a view the device context and target they draw with during
    /// the current frame.
    /// </summary>
    public class DrawManager
    {
        #region Properties
        /// <summary>
        /// Immediate context of the shared device; null before the view is initialised.
        /// </summary>
        public D3D11.DeviceContext Context { get; internal set; }

        /// <summary>
        /// Render target of the current frame; null outside a frame.
        /// </summary>
        public D3D11.RenderTargetView Target { get; internal set; }
        #endregion // Properties
    } // LORVIVIO.Editor.Controls.Direct3D.ViewModel.Drawing.DrawManager {Class}
} // LORVIVIO.Editor.Controls.Direct3D.ViewModel.Drawing {Namespace}
