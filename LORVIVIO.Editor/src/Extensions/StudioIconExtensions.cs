using System;
using System.Windows.Media.Imaging;
using LORVIVIO.Configuration;

namespace LORVIVIO.Editor.Extensions
{
    /// <summary>
    /// Provides extension methods for the <see cref="IStudio"/> interface.
    /// </summary>
    public static class StudioIconExtensions
    {
        /// <summary>
        /// The name of the assembly that this class lives in.
        /// </summary>
        private static readonly String AssemblyName = typeof(StudioIconExtensions).Assembly.GetName().Name;

        /// <summary>
        /// Gets the icon for the specified studio.
        /// </summary>
        /// <param name="value">
        /// The studio to gets the icon for.
        /// </param>
        /// <param name="imgSize">
        /// The typr of image size that is to be used for the studio image.
        /// </param>
        /// <returns>
        /// An image source containing the icon that represents the studio.
        /// </returns>
        public static BitmapSource GetStudioIcon(this IStudio value, StudioImageSize imgSize)
        {
            // A sketch: studio "Foo" with a size whose value is 16 gives
            // ".../Resources/Studio/Foo16.png", so resource files must be named as studio name
            // plus numeric size.
            string relativePath = String.Format("pack://application:,,,/{0};component/Resources/Studio/{1}{2}.png", AssemblyName, value.Name, (int)imgSize);
            // The image is not frozen and is loaded when used, so a missing resource may not fail
            // here.
            return new BitmapImage(new Uri(relativePath, UriKind.RelativeOrAbsolute));
        }

        /// <summary>
        /// Tries to get the icon for the specified studio.
        /// </summary>
        /// <param name="value">
        /// The studio to get the icon for.
        /// </param>
        /// <param name="imgSize">
        /// The type of image size that is to be used for the studio image.
        /// </param>
        /// <param name="image">
        /// An image source containing the icon that represents the studio.
        /// </param>
        /// <returns>
        /// True if the studio image was successfully retrieved; false otherwise.
        /// </returns>
        public static bool TryGetStudioIcon(this IStudio value, StudioImageSize imgSize, out BitmapSource image)
        {
            // Every exception is caught, so a bad name or an invalid Uri gives false rather than
            // throwing.
            try
            {
                image = value.GetStudioIcon(imgSize);
                return true;
            }
            catch (Exception)
            {
                image = null;
                return false;
            }
        }
    } // LORVIVIO.Editor.Extensions.StudioIconExtensions {Class}
} // LORVIVIO.Editor.Extensions {Namespace}
