using System;
using System.Windows.Media.Imaging;

namespace LORVIVIO.Base.Attributes
{

    /// <summary>
    /// Icon shown for an enum field. The source is kept as a string because attributes cannot
    /// take a Uri; it is normally a pack URI naming the assembly that holds the image.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class DisplayIconAttribute : Attribute
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="iconSource">URI of the icon image.</param>
        public DisplayIconAttribute(String iconSource)
        {
            this.IconSource = iconSource;
        }

        /// <summary>
        /// URI of the icon image, as given to the constructor.
        /// </summary>
        public String IconSource { get; private set; }

        /// <summary>
        /// Loads the image named by <see cref="IconSource"/>. Each read loads a new, frozen
        /// bitmap, so it can be shared across threads.
        /// </summary>
        public BitmapSource Icon
        {
            get
            {
                BitmapImage icon = new BitmapImage(new Uri(this.IconSource, UriKind.RelativeOrAbsolute));
                icon.Freeze();
                return icon;
            }
        }
    }

} // LORVIVIO.Base.Attributes namespace
