using System;
using System.Windows.Media.Imaging;
using LORVIVIO.Base.Extensions;

namespace LORVIVIO.Editor.Controls.ZoomCanvas
{
    /// <summary>
    /// Icons used by the zoom canvas commands.
    /// </summary>
    public static class ZoomCanvasIcons
    {
        #region Fields
        /// <summary>
        /// Private field used for the <see cref="ZoomExtents"/> property.
        /// </summary>
        private static BitmapSource _zoomExtents;

        /// <summary>
        /// A generic object that provides thread safety for the icons.
        /// </summary>
        private static readonly object _syncRoot = new object();
        #endregion // Fields

        #region Properties
        /// <summary>
        /// Gets the icon that shows the zoom extents command.
        /// </summary>
        public static BitmapSource ZoomExtents
        {
            get
            {
                if (_zoomExtents == null)
                {
                    lock (_syncRoot)
                    {
                        if (_zoomExtents == null)
                        {
                            _zoomExtents = Load("zoomExtents16");
                        }
                    }
                }

                return _zoomExtents;
            }
        }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Loads the named icon from this assembly's Resources folder and freezes it.
        /// </summary>
        /// <param name="resourceName">
        /// The name of the icon, without extension.
        /// </param>
        private static BitmapSource Load(String resourceName)
        {
            String assemblyName = typeof(ZoomCanvasIcons).Assembly.GetName().Name;
            String path = "pack://application:,,,/{0};component/Resources/{1}.png".FormatInvariant(assemblyName, resourceName);
            BitmapSource source = new BitmapImage(new Uri(path, UriKind.RelativeOrAbsolute));
            source.Freeze();
            return source;
        }
        #endregion // Methods
    } // LORVIVIO.Editor.Controls.ZoomCanvas.ZoomCanvasIcons {Class}
} // LORVIVIO.Editor.Controls.ZoomCanvas {Namespace}
