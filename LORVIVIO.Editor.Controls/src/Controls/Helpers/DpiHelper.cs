using System;
using System.Windows;
using System.Windows.Media;
using LORVIVIO.Interop.Microsoft.Windows;

namespace LORVIVIO.Editor.Controls.Helpers
{
    /// <summary>
    /// Provides high DPI support.
    /// </summary>
    public static class DpiHelper
    {
        /// <summary>
        /// The logical DPI value.
        /// </summary>
        private const double LogicalDpi = 96d;

        /// <summary>
        /// The device DPI on the x-axis.
        /// </summary>
        private static double _deviceDpiX;

        /// <summary>
        /// The device DPI on the y-axis.
        /// </summary>
        private static double _deviceDpiY;

        /// <summary>
        /// The transform from device points to device independent points.
        /// </summary>
        private static MatrixTransform _transformFromDevice;

        /// <summary>
        /// The transform from device independent points to device points.
        /// </summary>
        private static MatrixTransform _transformToDevice;

        /// <summary>
        /// Initializes static members of the <see cref="DpiHelper"/> class.
        /// </summary>
        static DpiHelper()
        {
            // Setup the device DPI values
            var windowDC = LORVIVIO.Interop.Microsoft.Windows.User32.GetDC(IntPtr.Zero);
            // GetDC with a null window returns the screen's device context. If that fails, both
            // axes fall back to 96 and every scale becomes 1.
            if (windowDC != IntPtr.Zero)
            {
                // These values are read once, when the type is first used, and are never
                // refreshed.
                _deviceDpiX = Gdi32.GetDeviceCaps(windowDC, DeviceCapability.LogicalPixelsX);
                _deviceDpiY = Gdi32.GetDeviceCaps(windowDC, DeviceCapability.LogicalPixelsY);
                // The device context is released straight away; only the two numbers are kept.
                User32.ReleaseDC(IntPtr.Zero, windowDC);
            }
            else
            {
                _deviceDpiX = LogicalDpi;
                _deviceDpiY = LogicalDpi;
            }

            // Setup the matrix transforms
            Matrix transformToDevice = Matrix.Identity;
            Matrix transformFromDevice = Matrix.Identity;
            // At 144 DPI the scale is 1.5 and its inverse is about 0.667, so 300 device pixels are
            // 200 logical units.
            double scaleX = DeviceDpiX / LogicalDpi;
            double scaleY = DeviceDpiY / LogicalDpi;
            transformToDevice.Scale(scaleX, scaleY);
            double inverseX = LogicalDpi / DeviceDpiX;
            double inverseY = LogicalDpi / DeviceDpiY;
            transformFromDevice.Scale(inverseX, inverseY);
            _transformToDevice = new MatrixTransform(transformToDevice);
            // Frozen transforms can be shared across threads and cannot be modified by callers.
            _transformToDevice.Freeze();
            _transformFromDevice = new MatrixTransform(transformFromDevice);
            _transformFromDevice.Freeze();
        }

        /// <summary>
        /// Gets a value representing the device DPI on the x-axis.
        /// </summary>
        public static double DeviceDpiX
        {
            get
            {
                return _deviceDpiX;
            }
        }

        /// <summary>
        /// Gets a value representing the device DPI on the y-axis.
        /// </summary>
        public static double DeviceDpiY
        {
            get
            {
                return _deviceDpiY;
            }
        }

        /// <summary>
        /// Gets a value representing the device to logical unit scaling factor on the x-axis.
        /// </summary>
        public static double DeviceToLogicalScalingFactorX
        {
            get
            {
                // Both matrices are pure scales, so M11 and M22 hold the whole factor for each
                // axis.
                return TransformFromDevice.Matrix.M11;
            }
        }

        /// <summary>
        /// Gets a value representing the device to logical unit scaling factor on the y-axis.
        /// </summary>
        public static double DeviceToLogicalScalingFactorY
        {
            get
            {
                return TransformFromDevice.Matrix.M22;
            }
        }

        /// <summary>
        /// Gets a value representing the logical to device unit scaling factor on the x-axis.
        /// </summary>
        public static double LogicalToDeviceScalingFactorX
        {
            get
            {
                return TransformToDevice.Matrix.M11;
            }
        }

        /// <summary>
        /// Gets a value representing the logical to device unit scaling factor on the y-axis.
        /// </summary>
        public static double LogicalToDeviceScalingFactorY
        {
            get
            {
                return TransformToDevice.Matrix.M22;
            }
        }

        /// <summary>
        /// Gets a value representing the transform from device to device independent pixels.
        /// </summary>
        public static MatrixTransform TransformFromDevice
        {
            get
            {
                return _transformFromDevice;
            }
        }

        /// <summary>
        /// Gets a value representing the transform from from device independent to device pixels.
        /// </summary>
        public static MatrixTransform TransformToDevice
        {
            get
            {
                return _transformToDevice;
            }
        }

        /// <summary>
        /// Converts this point from device pixels to device independent pixels.
        /// </summary>
        /// <param name="devicePoint">
        /// The point in device pixels that this method was invoked at.
        /// </param>
        /// <returns>
        /// The point in device independent pixels.
        /// </returns>
        public static Point DeviceToLogicalUnits(this Point devicePoint)
        {
            return TransformFromDevice.Transform(devicePoint);
        }

        /// <summary>
        /// Converts this rectangle from device pixels to device independent pixels.
        /// </summary>
        /// <param name="deviceRect">
        /// The rectangle in device pixels that this method was invoked at.
        /// </param>
        /// <returns>
        /// The rectangle in device independent pixels.
        /// </returns>
        public static Rect DeviceToLogicalUnits(this Rect deviceRect)
        {
            Rect devicePixel = deviceRect;
            // Rect is a value type, so the caller's rectangle is unchanged. Position and size both
            // scale: (30, 60, 90, 120) at 144 DPI becomes (20, 40, 60, 80).
            devicePixel.Transform(TransformFromDevice.Matrix);
            return devicePixel;
        }

        /// <summary>
        /// Converts this size from device pixels to device independent pixels.
        /// </summary>
        /// <param name="deviceSize">
        /// The size in device pixels that this method was invoked at.
        /// </param>
        /// <returns>
        /// The size in device independent pixels.
        /// </returns>
        public static Size DeviceToLogicalUnits(this Size deviceSize)
        {
            // A size only needs the scale factors. At 144 DPI, 300 by 150 becomes 200 by 100.
            double width = deviceSize.Width * DeviceToLogicalScalingFactorX;
            double height = deviceSize.Height * DeviceToLogicalScalingFactorY;

            return new Size(width, height);
        }

        /// <summary>
        /// Converts this point from device independent pixels to device pixels.
        /// </summary>
        /// <param name="logicalPoint">
        /// The point in device independent pixels that this method was invoked at.
        /// </param>
        /// <returns>
        /// The point in device pixels.
        /// </returns>
        public static Point LogicalToDeviceUnits(this Point logicalPoint)
        {
            // At 144 DPI, (20, 40) becomes (30, 60).
            return TransformToDevice.Transform(logicalPoint);
        }

        /// <summary>
        /// Converts this rectangle from device independent pixels to device pixels.
        /// </summary>
        /// <param name="logicalRect">
        /// The rectangle in device independent pixels that this method was invoked at.
        /// </param>
        /// <returns>
        /// The rectangle in device pixels.
        /// </returns>
        public static Rect LogicalToDeviceUnits(this Rect logicalRect)
        {
            Rect devicePixel = logicalRect;
            devicePixel.Transform(TransformToDevice.Matrix);
            return devicePixel;
        }

        /// <summary>
        /// Converts this size from device independent pixels to device pixels.
        /// </summary>
        /// <param name="logicalSize">
        /// The size in device independent pixels that this method was invoked at.
        /// </param>
        /// <returns>
        /// The size in device pixels.
        /// </returns>
        public static Size LogicalToDeviceUnits(this Size logicalSize)
        {
            // At 144 DPI, 200 by 100 becomes 300 by 150.
            double width = logicalSize.Width * LogicalToDeviceScalingFactorX;
            double height = logicalSize.Height * LogicalToDeviceScalingFactorY;

            return new Size(width, height);
        }
    } // LORVIVIO.Editor.Controls.Helpers.DpiHelper {Static Class}
} // LORVIVIO.Editor.Controls.Helpers {Namespace}
