namespace LORVIVIO.Editor.Controls.Direct3D.ViewModel
{
    using System;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Media;
    using SharpDX.Mathematics.Interop;
    using LORVIVIO.Editor.Controls.Direct3D.ViewModel.Drawing;

    /// <summary>
    /// Drives one Direct3D view: creates its surface on the shared device, runs a frame on every
    /// WPF render pass (update, clear, 3D, 2D, present, complete) and tears it down again.
    /// </summary>
    public class Direct3DViewModel : IDisposable
    {
        #region Fields
        private readonly Stopwatch _clock = new Stopwatch();
        private int _width;
        private int _height;
        private bool _initialised;
        #endregion // Fields

        #region Events
        /// <summary>Raised once the surface exists.</summary>
        public event Action Startup;

        /// <summary>Raised each frame with the seconds since the last frame and the surface size.</summary>
        public event Action<double, int, int> Update;

        /// <summary>Raised each frame after the 3D pass.</summary>
        public event Action Render2D;

        /// <summary>Raised each frame after the target is cleared.</summary>
        public event Action Render3D;

        /// <summary>Raised each frame after presenting.</summary>
        public event Action RenderComplete;

        /// <summary>Raised when the view is torn down.</summary>
        public event Action Shutdown;
        #endregion // Events

        #region Constructor(s)
        public Direct3DViewModel()
        {
            this.RenderView = new RenderView();
            this.DrawManager = new DrawManager();
        }
        #endregion // Constructor(s)

        #region Properties
        /// <summary>The shared Direct3D manager.</summary>
        public Direct3DManager D3DManager
        {
            get { return Direct3DManager.Instance; }
        }

        /// <summary>What the render callbacks draw with.</summary>
        public DrawManager DrawManager { get; private set; }

        /// <summary>The view's surface.</summary>
        public RenderView RenderView { get; private set; }

        /// <summary>Last mouse position over the surface.</summary>
        public Point MousePosition { get; private set; }
        #endregion // Properties

        #region Methods
        /// <summary>Records the mouse position over the surface.</summary>
        public void UpdateMousePosition(Point position)
        {
            this.MousePosition = position;
        }

        /// <summary>Sets the surface size; the surface is rebuilt at once when it already exists.</summary>
        public void UpdateSurfaceArea(int width, int height)
        {
            if (width == this._width && height == this._height)
                return;
            this._width = width;
            this._height = height;
            if (this._initialised)
                this.RenderView.Create(this.D3DManager.Device, width, height);
        }

        /// <summary>Creates the shared device and this view's surface, then starts rendering.</summary>
        public void InitializeDirect3D()
        {
            if (this._initialised)
                return;
            this.D3DManager.Setup();
            this.RenderView.Create(this.D3DManager.Device, this._width, this._height);
            this.DrawManager.Context = this.D3DManager.Device.ImmediateContext;
            this._initialised = true;
            this.Startup?.Invoke();
            this._clock.Restart();
            CompositionTarget.Rendering += this.OnRendering;
        }

        /// <summary>Stops rendering and releases the surface.</summary>
        public void Dispose()
        {
            if (!this._initialised)
                return;
            CompositionTarget.Rendering -= this.OnRendering;
            this._initialised = false;
            this.Shutdown?.Invoke();
            this.DrawManager.Target = null;
            this.DrawManager.Context = null;
            this.RenderView.Dispose();
        }

        private void OnRendering(object sender, EventArgs e)
        {
            double elapsed = this._clock.Elapsed.TotalSeconds;
            this._clock.Restart();
            this.Update?.Invoke(elapsed, this.RenderView.Width, this.RenderView.Height);

            var context = this.DrawManager.Context;
            var target = this.RenderView.TargetView;
            if (context == null || target == null)
                return;
            this.DrawManager.Target = target;
            context.OutputMerger.SetRenderTargets(target);
            context.Rasterizer.SetViewport(0, 0, this.RenderView.Width, this.RenderView.Height);
            context.ClearRenderTargetView(target, new RawColor4(0.0f, 0.0f, 0.0f, 1.0f));

            this.Render3D?.Invoke();
            this.Render2D?.Invoke();
            this.RenderView.Present();
            this.RenderComplete?.Invoke();
        }
        #endregion // Methods
    } // LORVIVIO.Editor.Controls.Direct3D.ViewModel.Direct3DViewModel {Class}
} // LORVIVIO.Editor.Controls.Direct3D.ViewModel {Namespace}
