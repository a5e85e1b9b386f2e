/*
 * Lazily loads three sizes of the Bugstar icon from PNG resources embedded in this assembly and
 * caches each as a frozen bitmap. Each property uses double-checked locking on one shared lock and
 * calls EnsureLoaded at most once per size. Later reads return the cached instance.
 */
using System;
using System.Globalization;
using System.Windows.Media.Imaging;

namespace LORVIVIO.Interop.Bugstar
{
    /// <summary>
    /// Bugstar icon cache
    /// </summary>
    public static class BugstarIcons
    {
        #region Private Static Fields

        private static readonly object SyncRoot = new object();

        /// <summary>
        /// Each field stays null until its matching property is first read.
        /// </summary>
        private static BitmapSource _bugstar128;
        private static BitmapSource _bugstar32;
        private static BitmapSource _bugstar16;

        #endregion

        #region Public Static Properties

        public static BitmapSource Bugstar128
        {
            get
            {
                // Once the bitmap is cached, reads skip the lock. The inner check stops two
                // threads that both saw null from loading the image twice.
                if (_bugstar128 == null)
                {
                    lock (SyncRoot)
                    {
                        if (_bugstar128 == null)
                            _bugstar128 = EnsureLoaded("Bugstar_128x128.png");
                    }
                }
                return _bugstar128;
            }
        }

        public static BitmapSource Bugstar32
        {
            get 
            {
                if (_bugstar32 == null)
                {
                    lock (SyncRoot)
                    {
                        if (_bugstar32 == null)
                            _bugstar32 = EnsureLoaded("Bugstar_32x32.png");
                    }
                }
                return _bugstar32; 
            }
        }

        public static BitmapSource Bugstar16
        {
            get
            {
                if (_bugstar16 == null)
                {
                    lock (SyncRoot)
                    {
                        if (_bugstar16 == null)
                            _bugstar16 = EnsureLoaded("Bugstar_16x16.png");
                    }
                }
                return _bugstar16;
            }
        }

        #endregion // Public Static Properties

        #region Private Static Member Functions

        /// <summary>
        /// Creates a bitmap image that holds the static bitmap source defined in the Resources
        /// </summary>
        /// <param name="resourceName"></param>
        private static BitmapSource EnsureLoaded(String resourceName)
        {
            // The pack URI needs this library's own assembly name so that it resolves resources
            // here rather than in the running application.
            string assemblyName = typeof(BugstarIcons).Assembly.GetName().Name;

            string assemblySource =
                String.Format(CultureInfo.InvariantCulture,
                "pack://application:,,,/{0};component/Resources/{1}",
                    assemblyName,
                    resourceName);

            Uri imageUri = new Uri(assemblySource, UriKind.RelativeOrAbsolute);
            BitmapImage image = new BitmapImage(imageUri);
            // Freezing makes the bitmap read-only and usable from any thread, which a static cache
            // shared across threads needs.
            image.Freeze();

            return image;
        }

        #endregion // Private Static Member Functions
    }
}
