/*
 * Lazily loads small platform icons from PNG resources compiled into this assembly and hands out
 * one cached, frozen bitmap per backing field. Each getter uses double-checked locking on one
 * shared lock: it reads its field and, only while it is null, takes the lock, rechecks, and calls
 * EnsureLoaded. EnsureLoaded builds a pack URI, creates the bitmap and freezes it. Several
 * properties share a field, so PS3, PS4 and PS5 return the same instance, as do Win32 and Win64,
 * and the three Xbox properties.
 */
using System;
using System.Windows.Media.Imaging;
using LORVIVIO.Base.Extensions;

namespace LORVIVIO.Platform
{
    /// <summary>
    /// Provides access to the platform icons.
    /// </summary>
    public static class PlatformIcons
    {
        /// <summary>
        /// One lock guards the loading of every icon, so loads of different icons still run one at
        /// a time. It is only taken while the requested field is null.
        /// </summary>
        private static object _syncRoot = new object();

        #region PlayStation Fields

        /// <summary>
        /// Backing cache for all three PlayStation properties. It stays null until the first of
        /// them is read, then holds the same frozen bitmap.
        /// </summary>
        private static BitmapSource _playstation;

        #endregion PlayStation Fields

        #region Windows Fields

        /// <summary>
        /// Shared by Win32 and Win64, so both return one instance loaded from one resource.
        /// </summary>
        private static BitmapSource _windows;

        #endregion Windows Fields

        #region Xbox Fields

        /// <summary>
        /// Shared by Xbox360, XboxOne and XboxSeriesX.
        /// </summary>
        private static BitmapSource _xbox;

        #endregion Xbox Fields

        #region Android Fields

        private static BitmapSource _android;

        #endregion Android Fields

        #region iOS Fields

        private static BitmapSource _ios;

        #endregion iOS Fields

        #region Stadia Fields

        private static BitmapSource _stadia;

        #endregion Stadia Fields

        #region Nintendo Switch

        private static BitmapSource _switch;

        #endregion Nintendo Switch

        #region Properties

        #region PlayStation Properties

        /// <summary>
        /// Gets the PlayStation 3 icon.
        /// </summary>
        public static BitmapSource PS3
        {
            get
            {
                // Lock-free check: once the icon is loaded, later reads return the cached bitmap
                // without contending for the lock.
                if (_playstation == null)
                {
                    lock (_syncRoot)
                    {
                        // Second check inside the lock. A thread that waited while another thread
                        // loaded the icon sees the field set and does not create a second bitmap.
                        if (_playstation == null)
                        {
                            EnsureLoaded(ref _playstation, "playstation16");
                        }
                    }
                }
                // Returned outside the lock, and once loaded it is the same instance for every
                // caller, including PS4 and PS5.
                return _playstation;
            }
        }

        /// <summary>
        /// Gets the PlayStation 4 icon.
        /// </summary>
        public static BitmapSource PS4
        {
            get
            {
                // Same pattern and same field as PS3, so whichever PlayStation property is read
                // first performs the load.
                if (_playstation == null)
                {
                    lock (_syncRoot)
                    {
                        if (_playstation == null)
                        {
                            EnsureLoaded(ref _playstation, "playstation16");
                        }
                    }
                }
                return _playstation;
            }
        }

        /// <summary>
        /// Gets the PlayStation 5 icon.
        /// </summary>
        public static BitmapSource PS5
        {
            get
            {
                if (_playstation == null)
                {
                    lock (_syncRoot)
                    {
                        if (_playstation == null)
                        {
                            // Passes the same resource name as PS3 and PS4, so the three
                            // properties cannot return different images.
                            EnsureLoaded(ref _playstation, "playstation16");
                        }
                    }
                }
                return _playstation;
            }
        }

        #endregion PlayStation Properties

        #region Windows Properties

        /// <summary>
        /// Gets the Win32 platform icon.
        /// </summary>
        public static BitmapSource Win32
        {
            get
            {
                if (_windows == null)
                {
                    lock (_syncRoot)
                    {
                        if (_windows == null)
                        {
                            // For "windows16", EnsureLoaded reads Resources/windows16.png from
                            // this assembly.
                            EnsureLoaded(ref _windows, "windows16");
                        }
                    }
                }
                return _windows;
            }
        }

        /// <summary>
        /// Gets the Win64 platform icon.
        /// </summary>
        public static BitmapSource Win64
        {
            get
            {
                if (_windows == null)
                {
                    lock (_syncRoot)
                    {
                        if (_windows == null)
                        {
                            EnsureLoaded(ref _windows, "windows16");
                        }
                    }
                }
                return _windows;
            }
        }

        #endregion Windows Properties

        #region Stadia Properties

        /// <summary>
        /// Gets the Stadia platform icon.
        /// </summary>
        public static BitmapSource Stadia
        {
            get
            {
                if (_stadia == null)
                {
                    lock (_syncRoot)
                    {
                        if (_stadia == null)
                        {
                            EnsureLoaded(ref _stadia, "yeti16");
                        }
                    }
                }
                return _stadia;
            }
        }

        #endregion Stadia Properties

        #region Xbox Properties

        /// <summary>
        /// Gets the Xbox 360 platform icon.
        /// </summary>
        public static BitmapSource Xbox360
        {
            get
            {
                if (_xbox == null)
                {
                    lock (_syncRoot)
                    {
                        if (_xbox == null)
                        {
                            // Loaded once for all three Xbox properties.
                            EnsureLoaded(ref _xbox, "xbox16");
                        }
                    }
                }
                return _xbox;
            }
        }

        /// <summary>
        /// Gets the Xbox One platform icon.
        /// </summary>
        public static BitmapSource XboxOne
        {
            get
            {
                if (_xbox == null)
                {
                    lock (_syncRoot)
                    {
                        if (_xbox == null)
                        {
                            EnsureLoaded(ref _xbox, "xbox16");
                        }
                    }
                }
                return _xbox;
            }
        }

        /// <summary>
        /// Gets the Xbox Series X platform icon.
        /// </summary>
        public static BitmapSource XboxSeriesX
        {
            get
            {
                if (_xbox == null)
                {
                    lock (_syncRoot)
                    {
                        if (_xbox == null)
                        {
                            EnsureLoaded(ref _xbox, "xbox16");
                        }
                    }
                }
                return _xbox;
            }
        }

        #endregion Xbox Properties

        #region Android Properties

        /// <summary>
        /// Gets the Android platform icon.
        /// </summary>
        public static BitmapSource Android
        {
            get
            {
                if (_android == null)
                {
                    lock (_syncRoot)
                    {
                        if (_android == null)
                        {
                            // Android, AppleIos and Switch each have their own field, so each
                            // loads its own bitmap on first read.
                            EnsureLoaded(ref _android, "android16");
                        }
                    }
                }
                return _android;
            }
        }

        #endregion Android Properties

        #region iOS Properties

        /// <summary>
        /// Gets the Apple iOS platform icon.
        /// </summary>
        public static BitmapSource AppleIos
        {
            get
            {
                if (_ios == null)
                {
                    lock (_syncRoot)
                    {
                        if (_ios == null)
                        {
                            EnsureLoaded(ref _ios, "appleios16");
                        }
                    }
                }
                return _ios;
            }
        }

        #endregion iOS Properties

        #region Nintendo Properties

        /// <summary>
        /// Gets the Nintendo Switch platform icon.
        /// </summary>
        public static BitmapSource Switch
        {
            get
            {
                if (_switch == null)
                {
                    lock (_syncRoot)
                    {
                        if (_switch == null)
                        {
                            EnsureLoaded(ref _switch, "switch16");
                        }
                    }
                }
                // If creating the bitmap throws, the exception leaves the lock and the getter. The
                // field is still null, so the next read tries again.
                return _switch;
            }
        }

        #endregion Nintendo Switch

        #endregion Properties

        #region Methods

        /// <summary>
        /// Takes the field by reference, so the loaded bitmap is written straight into the caller's
        /// cache. The getters call it while holding the shared lock.
        /// </summary>
        private static void EnsureLoaded(ref BitmapSource source, String resourceName)
        {
            // Leaves an already loaded icon untouched even when called without the getters'
            // checks.
            if (source != null)
            {
                return;
            }

            // The simple name of the assembly holding this class, so the URI points at resources
            // compiled into it whichever assembly starts the application.
            String assemblyName = typeof(PlatformIcons).Assembly.GetName().Name;

            String path = String.Format("Resources/{0}.png", resourceName);
            Uri uri = new Uri("pack://application:,,,/{0};component/{1}".FormatInvariant(assemblyName, path), UriKind.RelativeOrAbsolute);
            source = new BitmapImage(uri);
            // Freezing makes the bitmap read-only. In WPF that lets the one cached instance be
            // used from threads other than the one that created it.
            source.Freeze();
        }

        #endregion Methods
    }
}
