/*
 * Hosts a Direct3D render surface in a WPF control that takes its Direct3DViewModel from
 * DataContext rather than creating one. The constructor builds either a SharpDX RenderControl
 * inside a WindowsFormsHost or an Image backed by a D3DImage, chosen by the manager's integration
 * mode, and adds it to MainGrid. Direct3D wiring is set up and torn down both when the surface
 * loads or unloads and when DataContext changes. Each of these steps is queued through
 * DispatcherHelper.BeginInvokeOnUI at Render priority. Replacing the DataContext tears down the
 * old view model and wires up the new one.
 */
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
    /// Interaction logic for Direct3DViewExt.xaml.
    /// </summary>
    public partial class Direct3DViewExt : RsUserControl
    {
        /// <summary>
        /// Only one pair of host fields is set, depending on the integration mode at construction;
        /// the other pair stays null.
        /// </summary>
        private WinFormsIntegration.WindowsFormsHost _d3dFormHost = null;

        private Image _d3dImageHost = null;

        private SharpDX.Windows.RenderControl _d3dRenderControl = null;

        private D3DImage _d3DImage = null;

        #region Properties
        /// <summary>
        /// Element hosting the Direct3D surface.
        /// </summary>
        public FrameworkElement D3DSource
        {
            get
            {
                // The Image host is non-null only in D3DImage mode, so this yields the Image there
                // and the WindowsFormsHost otherwise.
                if (this._d3dImageHost is Image)
                    return this._d3dImageHost;
                else
                    return this._d3dFormHost;
            }
        }

        public bool IsD3DInitialized
        {
            get
            {
                // The view model is read from DataContext on each call, so this is false until a
                // Direct3DViewModel has been assigned.
                Direct3DViewModel viewModel = (this.DataContext as Direct3DViewModel);
                return viewModel != null && viewModel.D3DManager.IsSetup();
            }
        }
        #endregion // Properties

        #region Events
        /// <summary>
        /// Raised at the end of each queued load, after InitializeDirect3D, so it can fire again
        /// after a reload or DataContext change.
        /// </summary>
        public event Action D3DInitialized;
        #endregion // Events

        /// <summary>
        /// Initializes a new instance of the <see cref="Direct3DViewExt"/> class.
        /// </summary>
        public Direct3DViewExt()
        {
            // InitializeComponent must run before MainGrid and DebugPanel are used below, since
            // they come from the XAML.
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
            this.DataContextChanged += this.OnDataContextChanged;
            this.D3DSource.MouseMove += this.ImageHost_MouseMove;
            this.D3DSource.Loaded += this.UserControlLoaded;
            this.D3DSource.Unloaded += this.UserControlUnloaded;
            this.SizeChanged += this.SurfaceLayoutUpdated;

            // add the source to the ancestor element, Grid
            this.MainGrid.Children.Add(this.D3DSource);

            // hide the debug panel by default
            this.DebugPanel.Visibility = Visibility.Collapsed;
        }

        public void ImageHost_MouseMove(Object sender, MouseEventArgs e)
        {
            Direct3DViewModel viewModel = (this.DataContext as Direct3DViewModel);
            if (viewModel == null)
                return;
            // The position is relative to D3DSource, so the surface's top-left corner maps to
            // (0,0).
            viewModel.UpdateMousePosition(e.GetPosition(this.D3DSource));
        }

        protected override void OnRender(DrawingContext context)
        {
            base.OnRender(context);
        }

        private void OnDataContextChanged(Object sender, DependencyPropertyChangedEventArgs e)
        {
            // The old context is queued for teardown before the new one is queued for setup. A
            // null or non-view-model value on either side is skipped by the guards.
            this.UnloadDirect3D(e.OldValue);
            this.LoadDirect3D(e.NewValue);
        }

        private void UserControlLoaded(Object sender, RoutedEventArgs e)
        {
            this.LoadDirect3D(this.DataContext);
        }

        private void UserControlUnloaded(Object sender, RoutedEventArgs e)
        {
            this.UnloadDirect3D(this.DataContext);
        }

        private void LoadDirect3D(Object context)
        {
            Direct3DViewModel viewModel = context as Direct3DViewModel;
            if (viewModel == null)
                return;

            // A DataContext set before the control is loaded is not wired here; the Loaded handler
            // calls this again once loaded.
            if (!this.IsLoaded)
                return;

            Action loadDirect3D = () =>
            {
                if (Direct3DManager.Instance.Mode == Direct3DManager.IntegrationMode.WindowsForms)
                {
                    // In WindowsForms mode the render target is the RenderControl's own window
                    // handle.
                    viewModel.RenderView.D3DFormHost = this._d3dFormHost;
                    viewModel.RenderView.WindowHandle = this._d3dRenderControl.Handle;
                }
                else
                {
                    // In D3DImage mode the process main window handle is used, and frames go to
                    // the D3DImage.
                    viewModel.RenderView.WindowHandle = Process.GetCurrentProcess().MainWindowHandle;
                    viewModel.RenderView.D3DImage = this._d3DImage;
                }

                // setup the rest of the direct 3d wrapping
                viewModel.RenderView.D3DSource = this.D3DSource;
                // The int casts truncate fractional layout sizes, for example 640.7 becomes 640.
                viewModel.UpdateSurfaceArea((int)this.ActualWidth, (int)this.ActualHeight);
                viewModel.InitializeDirect3D();

                // execute the callback for d3d initialization
                if (this.D3DInitialized != null)
                    this.D3DInitialized();
            };

            DispatcherHelper.BeginInvokeOnUI(loadDirect3D, DispatcherPriority.Render);
        }

        private void UnloadDirect3D(Object context)
        {
            // There is no IsLoaded check, so teardown is queued even if the control never loaded.
            Direct3DViewModel viewModel = context as Direct3DViewModel;
            if (viewModel == null)
                return;

            Action unloadDirect3D = () =>
            {
                viewModel.Dispose();
                // Only the reference set for the current mode is cleared, mirroring LoadDirect3D.
                if (Direct3DManager.Instance.Mode == Direct3DManager.IntegrationMode.WindowsForms)
                    viewModel.RenderView.D3DFormHost = null;
                else
                    viewModel.RenderView.D3DImage = null;
                viewModel.RenderView.D3DSource = null;
                viewModel.RenderView.WindowHandle = IntPtr.Zero;
            };

            DispatcherHelper.BeginInvokeOnUI(unloadDirect3D, DispatcherPriority.Render);
        }

        /// <summary>
        /// Runs on every SizeChanged of the control and does nothing while no view model is set.
        /// </summary>
        private void SurfaceLayoutUpdated(Object sender, EventArgs e)
        {
            Direct3DViewModel viewModel = (this.DataContext as Direct3DViewModel);
            if (viewModel == null)
                return;
            viewModel.UpdateSurfaceArea((int)this.ActualWidth, (int)this.ActualHeight);
        }

        private void defaultViewRB_Checked(object sender, RoutedEventArgs e)
        {
            // Switches RenderView back to the normal render; ignored while no view model is set.
            Direct3DViewModel viewModel = (this.DataContext as Direct3DViewModel);
            if (viewModel == null)
                return;
            viewModel.RenderView.DisplayEntitySelectRender = false;
        }

        private void entitySelectViewRB_Checked(object sender, RoutedEventArgs e)
        {
            // Switches RenderView to the entity-select render; ignored while no view model is set.
            Direct3DViewModel viewModel = (this.DataContext as Direct3DViewModel);
            if (viewModel == null)
                return;
            viewModel.RenderView.DisplayEntitySelectRender = true;
        }
    }
}
