/*
 * Hands out shared bitmaps for the common commands. Each property asks GetIcon for a resource
 * name. The first request builds a pack URI into this assembly's Resources/Icons folder, loads and
 * freezes the bitmap and caches it by name. Later requests return that same instance.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using LORVIVIO.Base.Extensions;

namespace LORVIVIO.Editor
{
    /// <summary>
    /// The icons shared by the common commands, loaded on first use from this assembly's
    /// Resources/Icons folder and frozen so any thread can use them.
    /// </summary>
    public static class CommonIcons
    {
        #region Fields
        /// <summary>
        /// Cache keyed by resource name. It also serves as the lock object, so every read and write
        /// goes through GetIcon's lock.
        /// </summary>
        private static readonly Dictionary<String, BitmapSource> _icons = new Dictionary<String, BitmapSource>();
        #endregion

        #region Properties
        public static BitmapSource Close
        {
            get { return GetIcon("close16"); }
        }

        public static BitmapSource ClosedFolder
        {
            get { return GetIcon("closedFolder16"); }
        }

        public static BitmapSource Delete
        {
            get { return GetIcon("delete16"); }
        }

        public static BitmapSource FindNext
        {
            get { return GetIcon("findNext16"); }
        }

        public static BitmapSource FindPrevious
        {
            get { return GetIcon("findPrevious16"); }
        }

        public static BitmapSource NewFile
        {
            get { return GetIcon("newFile16"); }
        }

        public static BitmapSource OpenedFolder
        {
            get { return GetIcon("openedFolder16"); }
        }

        public static BitmapSource OpenFile
        {
            get { return GetIcon("openFile16"); }
        }

        public static BitmapSource Paste
        {
            get { return GetIcon("paste16"); }
        }

        public static BitmapSource Refresh
        {
            get { return GetIcon("refresh16"); }
        }

        public static BitmapSource Rename
        {
            get { return GetIcon("rename16"); }
        }

        public static BitmapSource Restart
        {
            get { return GetIcon("restart16"); }
        }

        public static BitmapSource SelectAll
        {
            get { return GetIcon("selectAll16"); }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Gets the named icon, loading it the first time.
        /// </summary>
        private static BitmapSource GetIcon(String resourceName)
        {
            // The lock makes check-then-add atomic. Without it, two threads asking for the same
            // icon could both load it and both call Add, and the second Add would throw on the
            // duplicate key.
            lock (_icons)
            {
                BitmapSource icon;
                if (!_icons.TryGetValue(resourceName, out icon))
                {
                    String assemblyName = typeof(CommonIcons).Assembly.GetName().Name;
                    String path = "pack://application:,,,/{0};component/Resources/Icons/{1}.png".FormatInvariant(assemblyName, resourceName);
                    icon = new BitmapImage(new Uri(path, UriKind.RelativeOrAbsolute));
                    // Freezing makes the bitmap read-only so the one cached instance can be used
                    // from any thread. It happens before Add, so an icon that fails to load is not
                    // cached and is tried again on the next call.
                    icon.Freeze();
                    _icons.Add(resourceName, icon);
                }

                return icon;
            }
        }
        #endregion
    } // LORVIVIO.Editor.CommonIcons {Class}
} // LORVIVIO.Editor {Namespace}
