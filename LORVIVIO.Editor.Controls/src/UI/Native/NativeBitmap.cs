using System;
using System.Runtime.InteropServices;

namespace LORVIVIO.Editor.UI.Native
{
    /// <summary>
    /// Owns a 32-bit top-down DIB section whose pixel memory is exposed through Bits; the GDI
    /// handle is freed on dispose or finalization.
    /// </summary>
    internal class NativeBitmap :
        IDisposable
    {
        #region Fields
        private readonly BITMAPINFO _bitmapInfo;
        private readonly IntPtr _bits;
        private bool _isDisposed;
        #endregion // Fields

        #region Constructor(s)
        /// <summary>
        /// Initializes a new instance of the <see cref="NativeBitmap"/> class.
        /// </summary>
        public NativeBitmap(IntPtr screenDrawingContext, int width, int height)
        {
            // The header size is taken from BITMAPINFOHEADER alone, so GDI reads no colour table,
            // which 32-bit uncompressed bitmaps do not use.
            _bitmapInfo.Size = (uint)Marshal.SizeOf(typeof(BITMAPINFOHEADER));
            _bitmapInfo.Planes = 1;
            _bitmapInfo.BitCount = 32;
            // Zero is uncompressed RGB; each row of width pixels is width * 4 bytes, so a 10 by 5
            // bitmap holds 200 bytes.
            _bitmapInfo.Compression = 0;
            _bitmapInfo.XPixelsPerMeter = 0;
            _bitmapInfo.YPixelsPerMeter = 0;
            // The width is positive for left-to-right orientation.
            _bitmapInfo.Width = width;
            // The height is negative for top-down orientation.
            _bitmapInfo.Height = -height;

            // Bits points into memory owned by the section and is valid only until Handle is
            // deleted.
            Handle = NativeMethods.CreateDeviceIndependentBitmapSection(screenDrawingContext, ref _bitmapInfo, out _bits);
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="NativeBitmap"/> class.
        /// </summary>
        ~NativeBitmap()
        {
            DisposeCore();
        }
        #endregion // Constructor(s)

        #region Properties
        public IntPtr Bits => _bits;

        public IntPtr Handle { get; }

        /// <summary>
        /// Negated back so callers see a positive height despite the top-down storage.
        /// </summary>
        public int Height => -_bitmapInfo.Height;

        public int Width => _bitmapInfo.Width;
        #endregion // Properties

        #region Methods
        public void Dispose()
        {
            DisposeCore();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes of the resources used by the current instance of the <see cref="NativeBitmap"/>
        /// class.
        /// </summary>
        private void DisposeCore()
        {
            if (!_isDisposed)
            {
                try
                {
                    DisposeNativeResources();
                }
                finally
                {
                    // Marked disposed even if deletion throws, so the handle is never deleted
                    // twice.
                    _isDisposed = true;
                }
            }
        }

        /// <summary>
        /// Disposes of the native resources used by the current instance of the
        /// <see cref="NativeBitmap"/> class.
        /// </summary>
        private void DisposeNativeResources()
        {
            NativeMethods.DeleteObject(Handle);
        }
        #endregion // Methods
    }
}
