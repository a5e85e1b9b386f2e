using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace LORVIVIO.Editor.Imaging
{
    /// <summary>
    /// The image manifests loaded by the application, through which every
    /// <see cref="ImageLibrary"/> finds the image for a moniker. A moniker defined in several
    /// manifests resolves to the first manifest loaded.
    /// </summary>
    public static class SystemImageManifests
    {
        #region Fields
        private static readonly List<ImageManifest> _manifests = new List<ImageManifest>();
        private static readonly object _syncRoot = new object();
        #endregion

        #region Events
        /// <summary>
        /// Occurs when a manifest has been added, so images not found before can be asked for
        /// again.
        /// </summary>
        public static event EventHandler NewManifestLoaded;
        #endregion

        #region Methods
        /// <summary>
        /// Adds a manifest that has been read.
        /// </summary>
        /// <param name="manifest">The manifest to add.</param>
        public static void AddManifest(ImageManifest manifest)
        {
            if (manifest == null)
            {
                throw new SmartArgumentNullException(() => manifest);
            }

            lock (_syncRoot)
            {
                _manifests.Add(manifest);
            }

            NewManifestLoaded?.Invoke(null, EventArgs.Empty);
        }

        /// <summary>
        /// Gets the image for the specified moniker and attributes, or null if no manifest
        /// defines it.
        /// </summary>
        public static ImageSource GetImage(ImageMoniker moniker, ImageAttributes attributes)
        {
            lock (_syncRoot)
            {
                foreach (ImageManifest manifest in _manifests)
                {
                    ImageSourcePack pack;
                    if (manifest.Images.TryGetPack(moniker, out pack))
                    {
                        return pack.GetImage(attributes);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Reads the manifest at the specified path and adds it; its read errors are in the
        /// manifest's <see cref="ImageManifest.Exceptions"/>.
        /// </summary>
        /// <returns>The manifest read.</returns>
        public static ImageManifest LoadManifest(String path)
        {
            ImageManifest manifest = new ImageManifestReader().Read(path);
            AddManifest(manifest);
            return manifest;
        }
        #endregion
    } // LORVIVIO.Editor.Imaging.SystemImageManifests {Class}
} // LORVIVIO.Editor.Imaging {Namespace}
