namespace LORVIVIO.Editor.Controls.Direct3D.View
{
    using LORVIVIO.Editor;
    using LORVIVIO.Editor.Controls.Direct3D.ViewModel;
    using System;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Interop;
    using System.Windows.Media;
    using System.Windows.Threading;
    using DrawingD3D = LORVIVIO.Editor.Controls.Direct3D.ViewModel.Drawing;
    using Forms = System.Windows.Forms;
    using WinFormsIntegration = System.Windows.Forms.Integration;

    /// <summary>
    /// Interaction logic for Direct3DView.xaml.
    /// </summary>
    public partial class Direct3DView : RsUserControl
    {
        /// <summary>
        /// The main viewmodel for this view.
        /// </summary>
        private Direct3DViewModel _viewmodel = null;

        /// <summary>
        /// Set only in WindowsForms mode; it then parents _d3dRenderControl and is what D3DSource
        /// returns.
        /// </summary>
        private WinFormsIntegration.WindowsFormsHost _d3dFormHost = null;

        /// <summary>
        /// Set only outside WindowsForms mode; when non-null, D3DSource returns it instead of the
        /// form host.
        /// </summary>
        private Image _d3dImageHost = null;

        /// <summary>
        /// The Windows Forms child whose Handle becomes the render window handle in WindowsForms
        /// mode.
        /// </summary>
        private SharpDX.Windows.RenderControl _d3dRenderControl = null;

        /// <summary>
        /// Image source passed to the render view outside WindowsForms mode; the view model draws
        /// into it.
        /// </summary>
        private D3DImage _d3DImage = null;

        #region Properties
        /// <summary>
        /// Main viewmodel assigned to this view.
        /// </summary>
        public LORVIVIO.Editor.Controls.Direct3D.ViewModel.Direct3DViewModel ViewModel
        {
            get
            {
                return this._viewmodel;
            }
            private set
            {
                this._viewmodel = value;
            }
        }

        /// <summary>
        /// Element hosting the Direct3D surface; exactly one of the two hosts is created, chosen by
        /// the manager's integration mode.
        /// </summary>
        public FrameworkElement D3DSource
        {
            get
            {
                if (this._d3dImageHost is Image)
                    return this._d3dImageHost;
                else
                    return this._d3dFormHost;
            }
        }

        /// <summary>
        /// False until a view model exists and its D3D manager reports setup, which only happens
        /// after the deferred load has run.
        /// </summary>
        public bool IsD3DInitialized
        {
            get
            {
                return this.ViewModel != null && this.ViewModel.D3DManager.IsSetup();
            }
        }
        #endregion // Properties

        #region Events
        /// <summary>
        /// Raised on the UI dispatcher after InitializeDirect3D, never straight from the Loaded
        /// event.
        /// </summary>
        public event Action D3DInitialized;
        #endregion // Events

        /// <summary>
        /// Initializes a new instance of the <see cref="Direct3DView"/> class.
        /// </summary>
        public Direct3DView()
        {
            // The view model must exist before any Loaded or SizeChanged handler can run, since
            // both use it without a null check.
            this.ViewModel = new LORVIVIO.Editor.Controls.Direct3D.ViewModel.Direct3DViewModel();
            this.InitializeComponent();

            // grab the form host and d3d image to be used for rendering
            if (Direct3DManager.Instance.Mode == Direct3DManager.IntegrationMode.WindowsForms)
            {
                this._d3dFormHost = new LORVIVIO.Editor.Controls.Direct3D.ViewModel.ExtendedWindowsFormsHost();
                this._d3dRenderControl = new SharpDX.Windows.RenderControl();
                this._d3dFormHost.Child = this._d3dRenderControl;
            }
            else
            {
                this._d3dImageHost = new Image();
                this._d3DImage = new D3DImage();
                this._d3dImageHost.Source = this._d3DImage;
            }

            // setup the events used to change the size of the surface
            this.D3DSource.Loaded += this.UserControlLoaded;
            this.D3DSource.Unloaded += this.UserControlUnloaded;
            // Size is taken from this control rather than from the host, so the surface follows
            // the whole user control.
            this.SizeChanged += this.SurfaceLayoutUpdated;

            // add the source to the ancestor element, Grid
            this.MainGrid.Children.Add(this.D3DSource);

            // set up the data context of this element.
            this.DataContext = this.ViewModel;

            // hide the debug panel by default
            this.DebugPanel.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Attached only in image mode; the position is relative to the image host, so (0,0) is its
        /// top-left corner.
        /// </summary>
        public void ImageHost_MouseMove(Object sender, MouseEventArgs e)
        {
            this.ViewModel.UpdateMousePosition(e.GetPosition(this._d3dImageHost));
        }

        /// <summary>
        /// Windows Forms reports pixel coordinates of the render control, not WPF
        /// device-independent units.
        /// </summary>
        private void RenderControl_MouseMove(Object sender, Forms.MouseEventArgs e)
        {
            this.ViewModel.UpdateMousePosition(new Point(e.X, e.Y));
        }

        /// <summary>
        /// Retrieves the direct3d manager assigned to this view.
        /// </summary>
        public Direct3DManager GetDirect3DManager()
        {
            return this.ViewModel.D3DManager;
        }

        /// <summary>
        /// Retrieves the draw manager assigned to this view.
        /// </summary>
        public DrawingD3D.DrawManager GetDrawManager()
        {
            return this.ViewModel.DrawManager;
        }

        /// <summary>
        /// Adds a callback to the startup event.
        /// </summary>
        public void AddStartupCallback(Action startup)
        {
            this._viewmodel.Startup += startup;
        }

        /// <summary>
        /// Adds a callback to the update event.
        /// </summary>
        public void AddUpdateCallback(Action<double, int, int> update)
        {
            this._viewmodel.Update += update;
        }

        /// <summary>
        /// Adds a callback to the 2d render event.
        /// </summary>
        public void AddRender2DCallback(Action render2D)
        {
            this._viewmodel.Render2D += render2D;
        }

        /// <summary>
        /// Adds a callback to the 3d render event.
        /// </summary>
        public void AddRender3DCallback(Action render3D)
        {
            this._viewmodel.Render3D += render3D;
        }

        /// <summary>
        /// Adds a callback to the render completed event.
        /// </summary>
        public void AddRenderCompleteCallback(Action renderComplete)
        {
            this._viewmodel.RenderComplete += renderComplete;
        }

        /// <summary>
        /// Adds a callback to the shutdown event.
        /// </summary>
        public void AddShutdownCallback(Action shutdown)
        {
            this._viewmodel.Shutdown += shutdown;
        }

        /// <summary>
        /// Removes a callback to the startup event.
        /// </summary>
        public void RemoveStartupCallback(Action startup)
        {
            this._viewmodel.Startup -= startup;
        }

        /// <summary>
        /// Removes a callback to the update event.
        /// </summary>
        public void RemoveUpdateCallback(Action<double, int, int> update)
        {
            this._viewmodel.Update -= update;
        }

        /// <summary>
        /// Removes a callback to the 2d render event.
        /// </summary>
        public void RemoveRender2DCallback(Action render2D)
        {
            this._viewmodel.Render2D -= render2D;
        }

        /// <summary>
        /// Removes a callback to the 3d render event.
        /// </summary>
        public void RemoveRender3DCallback(Action render3D)
        {
            this._viewmodel.Render3D -= render3D;
        }

        /// <summary>
        /// Removes a callback to the shutdown event.
        /// </summary>
        public void RemoveShutdownCallback(Action shutdown)
        {
            this._viewmodel.Shutdown -= shutdown;
        }

        /// <summary>
        /// Deferred at Render priority so the layout pass has set ActualWidth and ActualHeight
        /// before the surface is sized.
        /// </summary>
        private void UserControlLoaded(Object sender, RoutedEventArgs e)
        {
            Action loadDirect3D = () =>
            {
                if (Direct3DManager.Instance.Mode == Direct3DManager.IntegrationMode.WindowsForms)
                {
                    this._d3dRenderControl.MouseMove += this.RenderControl_MouseMove;
                    this.ViewModel.RenderView.D3DFormHost = this._d3dFormHost;
                    // Reading Handle creates the native window of the render control if it does
                    // not exist yet.
                    this.ViewModel.RenderView.WindowHandle = this._d3dRenderControl.Handle;
                }
                else
                {
                    this._d3dImageHost.MouseMove += this.ImageHost_MouseMove;
                    // The image path has no window of its own, so the device is tied to the
                    // process main window handle.
                    this.ViewModel.RenderView.WindowHandle = Process.GetCurrentProcess().MainWindowHandle;
                    this.ViewModel.RenderView.D3DImage = this._d3DImage;
                }

                // setup the rest of the direct 3d wrapping
                this._viewmodel.RenderView.D3DSource = this.D3DSource;
                // Size is set before InitializeDirect3D so the device is created at the current
                // layout size; casting truncates, so 640.7 becomes 640.
                this._viewmodel.UpdateSurfaceArea((int)this.ActualWidth, (int)this.ActualHeight);
                this._viewmodel.InitializeDirect3D();

                // execute the callback for d3d initialization
                if (this.D3DInitialized != null)
                    this.D3DInitialized();
            };

            DispatcherHelper.BeginInvokeOnUI(loadDirect3D, DispatcherPriority.Render);
        }

        /// <summary>
        /// Deferred at the same priority as loading, so a quick load and unload run in that order.
        /// </summary>
        private void UserControlUnloaded(Object sender, RoutedEventArgs e)
        {
            Action unloadDirect3D = () =>
            {
                // Dispose runs before the host references are cleared, while the render view can
                // still reach them.
                this._viewmodel.Dispose();
                // Only the image-mode handler is detached here; in WindowsForms mode the render
                // control keeps its MouseMove handler.
                this.D3DSource.MouseMove -= this.ImageHost_MouseMove;
                this.ViewModel.RenderView.D3DFormHost = null;
                this.ViewModel.RenderView.D3DImage = null;
                this.ViewModel.RenderView.D3DSource = null;
                this.ViewModel.RenderView.WindowHandle = IntPtr.Zero;
            };

            DispatcherHelper.BeginInvokeOnUI(unloadDirect3D, DispatcherPriority.Render);
        }

        /// <summary>
        /// Each resize passes the truncated control size; this can fire before the deferred load
        /// has run.
        /// </summary>
        private void SurfaceLayoutUpdated(Object sender, EventArgs e)
        {
            this._viewmodel.UpdateSurfaceArea((int)this.ActualWidth, (int)this.ActualHeight);
        }

        /// <summary>
        /// Debug switch; the panel holding it is collapsed in the constructor.
        /// </summary>
        private void defaultViewRB_Checked(object sender, RoutedEventArgs e)
        {
            this._viewmodel.RenderView.DisplayEntitySelectRender = false;
        }

        private void entitySelectViewRB_Checked(object sender, RoutedEventArgs e)
        {
            this._viewmodel.RenderView.DisplayEntitySelectRender = true;
        }
    }
}
