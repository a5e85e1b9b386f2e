using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Imaging;

namespace LORVIVIO.TechArt.UI.ViewModels
{
    /// <summary>
    /// Steps through a list of images, one shown at a time.
    /// </summary>
    public class ImageViewerViewModel : ViewModelBase
    {
        #region Fields
        private readonly IList<BitmapSource> _images;
        private int _index;
        #endregion

        #region Constructors
        /// <summary>
        /// Shows the images in the given order, starting at the first.
        /// </summary>
        public ImageViewerViewModel(IEnumerable<BitmapSource> images)
        {
            this._images = (images ?? Enumerable.Empty<BitmapSource>()).ToList();
        }
        #endregion

        #region Properties
        /// <summary>
        /// The image shown; null when there are none.
        /// </summary>
        public BitmapSource CurrentImage => this._images.Count == 0 ? null : this._images[this._index];
        #endregion

        #region Methods
        /// <summary>
        /// Shows the next image, wrapping to the first.
        /// </summary>
        public void Next()
        {
            this.Step(1);
        }

        /// <summary>
        /// Shows the previous image, wrapping to the last.
        /// </summary>
        public void Previous()
        {
            this.Step(-1);
        }

        private void Step(int step)
        {
            if (this._images.Count == 0)
            {
                return;
            }
            this._index = (this._index + step + this._images.Count) % this._images.Count;
            this.NotifyPropertyChanged(nameof(this.CurrentImage));
        }
        #endregion
    }
}
