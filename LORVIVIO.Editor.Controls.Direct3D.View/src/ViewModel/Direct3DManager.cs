namespace LORVIVIO.Editor.Controls.Direct3D.ViewModel
{
    using System;
    using SharpDX.Direct3D;
    using D3D11 = SharpDX.Direct3D11;

    /// <summary>
    /// Owns the Direct3D 11 device that every view of the process shares, and the way views
    /// bring the rendered surface into WPF.
    /// </summary>
    public class Direct3DManager : IDisposable
    {
        #region Enums
        /// <summary>
        /// How a view hosts its surface.
        /// </summary>
        public enum IntegrationMode
        {
            /// <summary>
            /// A Windows Forms render control whose window a swap chain presents into.
            /// </summary>
            WindowsForms,

            /// <summary>
            /// A WPF image over a D3DImage; the view renders into an offscreen target.
            /// </summary>
            D3DImage,
        }
        #endregion // Enums

        #region Fields
        private static readonly Lazy<Direct3DManager> _instance =
            new Lazy<Direct3DManager>(() => new Direct3DManager());
        private D3D11.Device _device;
        #endregion // Fields

        #region Properties
        /// <summary>
        /// The manager shared by every view.
        /// </summary>
        public static Direct3DManager Instance
        {
            get { return _instance.Value; }
        }

        /// <summary>
        /// How views host their surface; WindowsForms unless set before the first view is made.
        /// </summary>
        public IntegrationMode Mode { get; set; }

        /// <summary>
        /// The shared device; null until <see cref="Setup"/> has run.
        /// </summary>
        public D3D11.Device Device
        {
            get { return this._device; }
        }
        #endregion // Properties

        #region Constructor(s)
        private Direct3DManager()
        {
            this.Mode = IntegrationMode.WindowsForms;
        }
        #endregion // Constructor(s)

        #region Methods
        /// <summary>
        /// True once the shared device exists.
        /// </summary>
        public bool IsSetup()
        {
            return this._device != null;
        }

        /// <summary>
        /// Creates the shared hardware device (BGRA support, for Direct2D and D3DImage) if it does
        /// not exist yet.
        /// </summary>
        public void Setup()
        {
            if (this._device == null)
                this._device = new D3D11.Device(DriverType.Hardware, D3D11.DeviceCreationFlags.BgraSupport);
        }

        /// <summary>
        /// Releases the shared device.
        /// </summary>
        public void Dispose()
        {
            if (this._device != null)
            {
                this._device.Dispose();
                this._device = null;
            }
        }
        #endregion // Methods
    } // LORVIVIO.Editor.Controls.Direct3D.ViewModel.Direct3DManager {Class}
} // LORVIVIO.Editor.Controls.Direct3D.ViewModel {Namespace}
