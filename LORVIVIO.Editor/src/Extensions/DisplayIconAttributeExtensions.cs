using System;
using System.Windows.Media.Imaging;

using LORVIVIO.Base.Attributes;

namespace LORVIVIO.Editor.Extensions
{
    /// <summary>
    /// Provides extension methods for the <see cref="DisplayIconAttribute"/> class.
    /// </summary>
    public static class DisplayIconAttributeExtensions
    {
        /// <summary>
        /// Gets an <see cref="BitmapSource"/> from the <see cref="DisplayIconAttribute"/> parameter.
        /// </summary>
        /// <param name="attr">
        /// The <see cref="DisplayIconAttribute"/> with the <see cref="DisplayIconAttribute.IconSource"/> to create the <see cref="BitmapSource"/> from.
        /// </param>
        /// <returns>
        /// An <see cref="BitmapSource"/> created from <see cref="DisplayIconAttribute.IconSource"/>.
        /// </returns>
        public static BitmapSource GetIcon(this DisplayIconAttribute attr)
        {
            // A null, empty or whitespace-only source cannot form a Uri, so it is rejected before
            // construction.
            if (String.IsNullOrWhiteSpace(attr.IconSource))
            {
                throw new ArgumentException("UriSource not available.");
            }

            // The icon source is passed as a string that possibly represents a Uri because attributes cannot take a Uri type.
            BitmapImage icon = new BitmapImage(new Uri(attr.IconSource.Replace(@"LORVIVIO.Base", "LORVIVIO.Editor").Replace(@"LORVIVIO.Platform", "LORVIVIO.Editor"), UriKind.RelativeOrAbsolute));
            // Freezing makes the bitmap read-only and usable across threads, so one instance can
            // be shared by bindings.
            icon.Freeze();
            return icon;
        }
    } // LORVIVIO.Editor.Extensions.DisplayIconAttributeExtensions {Class}
} // LORVIVIO.Editor.Extensions {Namespace}
