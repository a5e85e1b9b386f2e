/*
 * Caches images per set of display attributes, keeping at most one entry for each distinct
 * ImageAttributes value. Lookups are a linear scan that compares entries with
 * ImageAttributes.Equals. SetImage replaces the image of an existing entry or appends a new one.
 * Entries are never removed.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace LORVIVIO.Editor.Imaging
{
    internal class LoadedImageCollection
    {
        #region Fields
        private readonly List<LoadedImage> _images;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="LoadedImageCollection"/> class.
        /// </summary>
        public LoadedImageCollection()
        {
            _images = new List<LoadedImage>();
        }
        #endregion

        #region Properties
        public int Count
        {
            get { return _images.Count; }
        }
        #endregion

        #region Methods
        public ImageSource FindImage(ImageAttributes attributes)
        {
            LoadedImage image = Find(attributes);
            if (image == null)
            {
                // Null here means there is no entry, but a stored null image also comes back as
                // null, so callers cannot tell these two cases apart.
                return null;
            }

            return image.Image;
        }

        public void SetImage(ImageAttributes attributes, ImageSource image)
        {
            LoadedImage item = Find(attributes);
            if (item != null)
            {
                // An existing entry is updated in place rather than added again, which keeps the
                // attributes unique.
                item.Image = image;
                return;
            }

            item = new LoadedImage(attributes, image);
            _images.Add(item);
        }

        private LoadedImage Find(ImageAttributes attributes)
        {
            // All four attribute fields must match; for example, the same size with a different
            // background colour finds nothing.
            return _images.FirstOrDefault(image => image.Attributes.Equals(attributes));
        }
        #endregion
    } // LORVIVIO.Editor.Imaging.LoadedImageCollection
}
