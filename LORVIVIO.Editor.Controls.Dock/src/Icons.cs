using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Media.Imaging;
using LORVIVIO.Base.Extensions;

namespace LORVIVIO.Editor.Controls.Dock
{
    /// <summary>
    /// Icons that we use within the control that is made available for re-use.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "The code is the simplest to just re-use the icon structure.")]
    public static class Icons
    {
        /// <summary>
        /// Represents the icon that is used to close all of the open documents.
        /// </summary>
        private static BitmapSource _closeAllDocuments;

        /// <summary>
        /// Represents the icon that is used to lock a toolbar.
        /// </summary>
        private static BitmapSource _lock;

        /// <summary>
        /// The object used to synchronise the loading of the icons.
        /// </summary>
        private static object _syncRoot = new object();

        /// <summary>
        /// Gets the 16x16 icon that is used to close all of the open documents.
        /// </summary>
        public static BitmapSource CloseAllDocuments
        {
            get
            {
                // The first check avoids locking once the icon is loaded. The second check, inside
                // the lock, stops two threads that both saw null from loading it twice.
                if (_closeAllDocuments == null)
                {
                    lock (_syncRoot)
                    {
                        if (_closeAllDocuments == null)
                        {
                            EnsureLoaded(ref _closeAllDocuments, "closeAllDocuments16");
                        }
                    }
                }

                return _closeAllDocuments;
            }
        }

        /// <summary>
        /// Gets the icon that is used to lock a toolbar.
        /// </summary>
        public static BitmapSource Lock
        {
            get
            {
                if (_lock == null)
                {
                    lock (_syncRoot)
                    {
                        if (_lock == null)
                        {
                            EnsureLoaded(ref _lock, "lock");
                        }
                    }
                }

                return _lock;
            }
        }

        /// <summary>
        /// Ensures that the specified bitmap source is loaded from the assembly
        /// resources.
        /// </summary>
        /// <param name="source">
        /// The bitmap source that needs to be loaded.
        /// </param>
        /// <param name="resourceName">
        /// The name of the resource.
        /// </param>
        private static void EnsureLoaded(ref BitmapSource source, string resourceName)
        {
            // A bitmap that is already loaded is left as it is, so callers may call this
            // repeatedly.
            if (source != null)
            {
                return;
            }

            string assemblyName = typeof(Icons).Assembly.GetName().Name;
            // For the resource name "lock" this gives "Resources/lock.png", which must be built
            // into this assembly as a Resource item.
            string path = "Resources/" + resourceName + ".png";
            string uri = "pack://application:,,,/{0};component/{1}";
            uri = uri.FormatInvariant(assemblyName, path);
            Uri iconUri = new Uri(uri, UriKind.RelativeOrAbsolute);
            source = new BitmapImage(iconUri);
            // Freezing makes the bitmap immutable and lets other threads use it, not just the one
            // that created it.
            source.Freeze();
        }
    } // LORVIVIO.Editor.Controls.Dock.Icons {Class}
} // LORVIVIO.Editor.Controls.Dock {Namespace}
