using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using LORVIVIO.Base.Logging;
using System.Windows.Media.Imaging;
using LORVIVIO.Configuration.Implementation;

namespace LORVIVIO.Configuration
{
    /// <summary>
    /// Studio icon collection.
    /// </summary>
    public class StudioIconCollection
    {
        #region Member Data
        /// <summary>
        /// Reference to the dictionary that holds the studio icons
        /// </summary>
        private readonly Dictionary<StudioImageSize, BitmapSource> _studioIconCollection;

        /// <summary>
        /// The log object to use.
        /// </summary>
        private readonly ILog _log;

        /// <summary>
        /// The name of the studio.
        /// </summary>
        private readonly string _studioName;
        #endregion // Member Data
        #region Constructor
        public StudioIconCollection(ILog log, string studioName)
        {
            _log = log;
            _studioName = studioName;
            _studioIconCollection = new Dictionary<StudioImageSize, BitmapSource>();
        }
        #endregion
        #region Properties
        /// <summary>
        /// Gets the studio icon for a specific size.
        /// </summary>
        public BitmapSource this[StudioImageSize size]
        {
            get
            {
                // Each size is loaded on first request only; the dictionary is not locked, so
                // concurrent first access can collide.
                if (!_studioIconCollection.ContainsKey(size))
                {
                    // A failed load caches null for that size, so later calls return null without
                    // retrying or logging again.
                    _studioIconCollection.Add(size, EnsureLoaded(_log, _studioName, size));
                }
                return _studioIconCollection[size];
            }
        }
        #endregion
        #region Methods
        /// <summary>
        /// Makes sure the embedded resource is fully loaded.
        /// </summary>
        private static BitmapSource EnsureLoaded(ILog log, String studioName, StudioImageSize imgSize)
        {
            // Resources are resolved from the assembly containing Studio, not the calling
            // assembly.
            String studioIconAssembly = typeof(Studio).Assembly.GetName().Name;
            // Size enum value becomes the file suffix, e.g. studio "Main" with a size of value 16
            // gives "Main16.png".
            String studioIconName = String.Format("{0}{1}.png", studioName, (int)imgSize);
            String studioIconUri = String.Format(CultureInfo.InvariantCulture,
                "pack://application:,,,/{0};component/Resources/{1}",
                studioIconAssembly, studioIconName);

            Uri embUri = new Uri(studioIconUri, UriKind.RelativeOrAbsolute);
            try
            {
                BitmapImage ret = new BitmapImage(embUri);
                // Freezing makes the bitmap read-only so it can be shared across threads and
                // cached.
                ret.Freeze();
                return ret;
            }
            catch (Exception ex)
            {
                // Any load failure is downgraded to a warning and yields a null image.
                log.ToolExceptionAsWarning(ex, "No studio icon found in LORVIVIO.Configuration for {0}.", studioName);
                return null;
            }
        }
        #endregion
    }
}
