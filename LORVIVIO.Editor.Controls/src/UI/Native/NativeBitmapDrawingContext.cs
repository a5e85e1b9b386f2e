using System;

namespace LORVIVIO.Editor.UI.Native
{
    /// <summary>
    /// Caches the device contexts for a layered window so you can change the bits in a layered
    /// window without reconstructing them each time before blitting them on to the layered
    /// window.
    /// </summary>
    internal class NativeBitmapDrawingContext : IDisposable
    {
        #region Fields
        /// <summary>
        /// The private reference to the native bitmap that is represented by this object.
        /// </summary>
        private readonly NativeBitmap _bitmap;

        /// <summary>
        /// The object that was selected into the window device context before the bitmap.
        /// </summary>
        private readonly IntPtr _oldWindowObject;

        /// <summary>
        /// A private value indicating whether the managed resources have been disposed yet.
        /// </summary>
        private bool _isDisposed;
        #endregion Fields

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="NativeBitmapDrawingContext"/> class.
        /// </summary>
        /// <param name="width">
        /// The width of the hidden bitmap.
        /// </param>
        /// <param name="height">
        /// The height of the hidden bitmap.
        /// </param>
        public NativeBitmapDrawingContext(int width, int height)
        {
            // GetDC with a zero handle returns the screen DC, which must later be freed with
            // ReleaseDC rather than DeleteDC. On each failure below, construction stops early:
            // later handles stay IntPtr.Zero and no bitmap is created.
            ScreenDeviceContext = NativeMethods.GetDC(IntPtr.Zero);
            if (ScreenDeviceContext == IntPtr.Zero)
            {
                return;
            }

            // Both memory DCs are compatible with the screen. This one holds the composed image,
            // and the background DC is reused to select each source bitmap.
            WindowDeviceContext = NativeMethods.CreateCompatibleDC(ScreenDeviceContext);
            if (WindowDeviceContext == IntPtr.Zero)
            {
                return;
            }

            BackgroundDeviceContext = NativeMethods.CreateCompatibleDC(ScreenDeviceContext);
            if (BackgroundDeviceContext == IntPtr.Zero)
            {
                return;
            }

            Blend = new BLENDFUNCTION(255, 1);
            _bitmap = new NativeBitmap(ScreenDeviceContext, width, height);
            // Selecting _bitmap here means everything blended into WindowDeviceContext is written
            // into _bitmap.
            _oldWindowObject = NativeMethods.SelectObject(WindowDeviceContext, _bitmap.Handle);
        }
        #endregion Constructors

        #region Destructor
        /// <summary>
        /// Finalizes an instance of the <see cref="NativeBitmapDrawingContext"/> class.
        /// </summary>
        ~NativeBitmapDrawingContext()
        {
            // The finalizer skips _bitmap and releases only the three device contexts.
            this.Dispose(false);
        }
        #endregion Destructor

        #region Properties
        /// <summary>
        /// Gets the handle for the device context that is used to draw the background.
        /// </summary>
        public IntPtr BackgroundDeviceContext { get; private set; }

        /// <summary>
        /// Gets the blend function that is used to perform the per-pixel composition of the source
        /// and destination bitmaps for the layered window.
        /// </summary>
        /// <remarks>
        /// http://msdn.microsoft.com/en-us/library/dd183393(v=VS.85).aspx
        /// </remarks>
        public BLENDFUNCTION Blend { get; private set; }

        /// <summary>
        /// Gets the height in pixels for the bitmap.
        /// </summary>
        public int Height
        {
            // Width and Height read from _bitmap, which exists only when construction got past all
            // three device contexts.
            get { return _bitmap.Height; }
        }

        /// <summary>
        /// Gets a handle to the device context that represents the screen.
        /// </summary>
        public IntPtr ScreenDeviceContext { get; private set; }

        /// <summary>
        /// Gets the width in pixels for the bitmap.
        /// </summary>
        public int Width
        {
            get { return _bitmap.Width; }
        }

        /// <summary>
        /// Gets the handle for the device context that is used to draw the window contents.
        /// </summary>
        public IntPtr WindowDeviceContext { get; private set; }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Disposes of the resources and objects used by this instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Draws the provided source bitmap over the background bitmap at the provided position with
        /// the specified width and height.
        /// </summary>
        /// <param name="bitmap">
        /// The bitmap that will be drawn over the background.
        /// </param>
        /// <param name="rect">
        /// The position and size where the bitmap will be drawn.
        /// </param>
        /// <returns>
        /// The <see cref="SIZE"/> value which contains the width and height of the draw region within
        /// the background bitmap.
        /// </returns>
        public SIZE DrawBitmap(NativeBitmap bitmap, RECT rect)
        {
            int sourceWidth = bitmap.Width;
            int sourceHeight = bitmap.Height;

            IntPtr dstDC = this.WindowDeviceContext;
            IntPtr srcDC = this.BackgroundDeviceContext;
            BLENDFUNCTION blend = this.Blend;
            // Select the given bitmap in to the background device context.
            NativeMethods.SelectObject(srcDC, bitmap.Handle);
            // The full source is stretched to fit rect. For example, a 32x32 bitmap drawn into a
            // 64x16 rect is doubled horizontally and halved vertically. The returned size is the
            // rect's size, not the source's.
            NativeMethods.AlphaBlend(
                dstDC,
                rect.Left,
                rect.Top,
                rect.Width,
                rect.Height,
                srcDC,
                0,
                0,
                sourceWidth,
                sourceHeight,
                blend);

            return new SIZE(rect.Width , rect.Height);
        }

        /// <summary>
        /// Draws the provided source bitmap over the background bitmap at the provided position.
        /// </summary>
        /// <param name="bitmap">
        /// The bitmap that will be drawn over the background.
        /// </param>
        /// <param name="location">
        /// The position within the background where the bitmap will be drawn.
        /// </param>
        /// <returns>
        /// The <see cref="SIZE"/> value which contains the width and height of the draw region within
        /// the background bitmap.
        /// </returns>
        public SIZE DrawBitmap(NativeBitmap bitmap, POINT location)
        {
            int sourceWidth = bitmap.Width;
            int sourceHeight = bitmap.Height;

            IntPtr dstDC = this.WindowDeviceContext;
            IntPtr srcDC = this.BackgroundDeviceContext;
            BLENDFUNCTION blend = this.Blend;
            // Select the given bitmap in to the background device context.
            NativeMethods.SelectObject(srcDC, bitmap.Handle);
            // No scaling happens here. A 40x30 bitmap at (10,20) covers x 10..49 and y 20..49, and
            // 40x30 is returned.
            NativeMethods.AlphaBlend(
                dstDC,
                location.X,
                location.Y,
                sourceWidth,
                sourceHeight,
                srcDC,
                0,
                0,
                sourceWidth,
                sourceHeight,
                blend);

            return new SIZE(sourceWidth, sourceHeight);
        }

        /// <summary>
        /// Disposes of any resources and objects used by this instance based on the value of the
        /// given parameter.
        /// </summary>
        /// <param name="disposeManaged">
        /// True to dispose of both unmanaged and managed resources; false to dispose of just unmanaged
        /// resources.
        /// </param>
        private void Dispose(bool disposeManaged)
        {
            if (!_isDisposed)
            {
                try
                {
                    if (disposeManaged)
                    {
                        DisposeManagedResources();
                    }

                    DisposeNativeResources();
                }
                finally
                {
                    // The instance is marked disposed even if a release throws, so the finalizer
                    // does not repeat the cleanup.
                    _isDisposed = true;
                }
            }
        }

        /// <summary>
        /// Disposes of any managed resources and objects in use by the current instance.
        /// </summary>
        private void DisposeManagedResources()
        {
            if (_bitmap != null)
            {
                NativeMethods.SelectObject(WindowDeviceContext, _oldWindowObject);
                _bitmap.Dispose();
            }
        }

        /// <summary>
        /// Disposes of any native resources in use by the current instance.
        /// </summary>
        private void DisposeNativeResources()
        {
            if (ScreenDeviceContext != IntPtr.Zero)
            {
                // This pairs with GetDC in the constructor. A zero handle means it was never
                // obtained and is skipped.
                NativeMethods.ReleaseDC(IntPtr.Zero, ScreenDeviceContext);
            }

            if (WindowDeviceContext != IntPtr.Zero)
            {
                // Contexts from CreateCompatibleDC are freed with DeleteDC.
                NativeMethods.DeleteDC(WindowDeviceContext);
            }

            if (BackgroundDeviceContext != IntPtr.Zero)
            {
                NativeMethods.DeleteDC(BackgroundDeviceContext);
            }
        }
        #endregion Methods
    }
} // LORVIVIO.Editor.UI.Native
