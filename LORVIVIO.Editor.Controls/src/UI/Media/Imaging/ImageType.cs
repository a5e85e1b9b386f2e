using LORVIVIO.Base.Collections;
using LORVIVIO.Editor.Controls.Helpers;

namespace LORVIVIO.Editor.UI.Media.Imaging
{
    /// <summary>
    /// Defines the different types of images that are supported.
    /// </summary>
    public enum ImageType
    {
        /// <summary>
        /// Defines an image that is stored as a bitmap.
        /// </summary>
        Bitmap,

        /// <summary>
        /// Defines an image that is stored as a Microsoft XAML vector image.
        /// </summary>
        Vector
    }
}
