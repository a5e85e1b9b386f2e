/*
 * Holds one image together with the attributes it goes with and a flag saying whether it is
 * cached; it is a plain mutable container with no logic of its own. Nothing here keeps the image
 * and the attributes consistent with each other, so callers must set all three values themselves.
 */
using System.Windows.Media;

namespace LORVIVIO.Editor.Imaging
{
    public class ImageInformation
    {
        #region Fields
        private ImageAttributes _attributes;

        private ImageSource _image;

        private bool _isCached;
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="ImageInformation"/> class.
        /// </summary>
        public ImageInformation()
        {
        }
        #endregion

        #region Properties
        public ImageAttributes Attributes
        {
            get { return _attributes; }
            set { _attributes = value; }
        }

        public ImageSource Image
        {
            get { return _image; }
            set { _image = value; }
        }

        public bool IsCached
        {
            get { return _isCached; }
            set { _isCached = value; }
        }
        #endregion
    }
}
