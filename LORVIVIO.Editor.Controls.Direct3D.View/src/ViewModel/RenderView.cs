namespace LORVIVIO.Editor.Controls.Direct3D.ViewModel
{
    using System;
    using System.Windows;
    using System.Windows.Forms.Integration;
    using System.Windows.Interop;
    using SharpDX.DXGI;
    using D3D11 = SharpDX.Direct3D11;

    /// <summary>
    /// The surface a view renders into: a swap chain on the render control's window in
    /// WindowsForms mode, an offscreen target otherwise, sized to the view.
    /// </summary>
    public class RenderView : IDisposable
    {
        #region Fields
        private SwapChain _swapChain;
        private D3D11.Texture2D _target;
        private D3D11.RenderTargetView _targetView;
        private int _width;
        private int _height;
        #endregion // Fields

        #region Properties
        /// <summary>
        /// Form host of the render control (WindowsForms mode only).
        /// </summary>
        public WindowsFormsHost D3DFormHost { get; set; }

        /// <summary>
        /// Window the swap chain presents into.
        /// </summary>
        public IntPtr WindowHandle { get; set; }

        /// <summary>
        /// Image source of the view (D3DImage mode only).
        /// </summary>
        public D3DImage D3DImage { get; set; }

        /// <summary>
        /// The element that shows the surface.
        /// </summary>
        public FrameworkElement D3DSource { get; set; }

        /// <summary>
        /// True when the render callbacks are to draw the entity selection pass instead of the
        /// normal scene (debug view).
        /// </summary>
        public bool DisplayEntitySelectRender { get; set; }

        /// <summary>
        /// Target of the current surface; null until created.
        /// </summary>
        public D3D11.RenderTargetView TargetView
        {
            get { return this._targetView; }
        }

        /// <summary>
        /// Surface width in pixels.
        /// </summary>
        public int Width
        {
            get { return this._width; }
        }

        /// <summary>
        /// Surface height in pixels.
        /// </summary>
        public int Height
        {
            get { return this._height; }
        }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// (Re)creates the surface on the given device at the given size (at least 1x1).
        /// </summary>
        public void Create(D3D11.Device device, int width, int height)
        {
            this._width = Math.Max(1, width);
            this._height = Math.Max(1, height);
            this.ReleaseTarget();

            if (this.WindowHandle != IntPtr.Zero && this.D3DImage == null)
            {
                if (this._swapChain == null)
                {
                    SwapChainDescription description = new SwapChainDescription()
                    {
                        BufferCount = 1,
                        ModeDescription = new ModeDescription(this._width, this._height, new Rational(60, 1), Format.B8G8R8A8_UNorm),
                        IsWindowed = true,
                        OutputHandle = this.WindowHandle,
                        SampleDescription = new SampleDescription(1, 0),
                        SwapEffect = SwapEffect.Discard,
                        Usage = Usage.RenderTargetOutput,
                    };
                    using (SharpDX.DXGI.Device dxgiDevice = device.QueryInterface<SharpDX.DXGI.Device>())
                    using (Factory factory = dxgiDevice.Adapter.GetParent<Factory>())
                    {
                        this._swapChain = new SwapChain(factory, device, description);
                    }
                }
                else
                {
                    this._swapChain.ResizeBuffers(1, this._width, this._height, Format.B8G8R8A8_UNorm, SwapChainFlags.None);
                }
                this._target = D3D11.Resource.FromSwapChain<D3D11.Texture2D>(this._swapChain, 0);
            }
            else
            {
                this._target = new D3D11.Texture2D(device, new D3D11.Texture2DDescription()
                {
                    Width = this._width,
                    Height = this._height,
                    MipLevels = 1,
                    ArraySize = 1,
                    Format = Format.B8G8R8A8_UNorm,
                    SampleDescription = new SampleDescription(1, 0),
                    Usage = D3D11.ResourceUsage.Default,
                    BindFlags = D3D11.BindFlags.RenderTarget | D3D11.BindFlags.ShaderResource,
                    OptionFlags = D3D11.ResourceOptionFlags.Shared,
                });
            }
            this._targetView = new D3D11.RenderTargetView(device, this._target);
        }

        /// <summary>
        /// Shows the finished frame: presents the swap chain, or marks the image dirty.
        /// </summary>
        public void Present()
        {
            if (this._swapChain != null)
            {
                this._swapChain.Present(1, PresentFlags.None);
            }
            else if (this.D3DImage != null && this.D3DImage.IsFrontBufferAvailable && this.D3DImage.PixelWidth > 0)
            {
                this.D3DImage.Lock();
                this.D3DImage.AddDirtyRect(new Int32Rect(0, 0, this.D3DImage.PixelWidth, this.D3DImage.PixelHeight));
                this.D3DImage.Unlock();
            }
        }

        /// <summary>
        /// Releases the surface.
        /// </summary>
        public void Dispose()
        {
            this.ReleaseTarget();
            if (this._swapChain != null)
            {
                this._swapChain.Dispose();
                this._swapChain = null;
            }
        }

        private void ReleaseTarget()
        {
            if (this._targetView != null)
            {
                this._targetView.Dispose();
                this._targetView = null;
            }
            if (this._target != null)
            {
                this._target.Dispose();
                this._target = null;
            }
        }
        #endregion // Methods
    } // LORVIVIO.Editor.Controls.Direct3D.ViewModel.RenderView {Class}
} // LORVIVIO.Editor.Controls.Direct3D.ViewModel {Namespace}
