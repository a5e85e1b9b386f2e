using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using LORVIVIO.Editor.Imaging;

namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// A custom <see cref="Image"/> control that exposes settings for crisp scaling, the actual DPI
    /// and greyscaling of the rendered image.
    /// </summary>
    public class RsCrispImage : Image
    {
        #region Dependency Properties

        /// <summary>
        /// Defines the <see cref="ActualDpi"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ActualDpiProperty;

        /// <summary>
        /// Defines the <see cref="GreyscaleBias"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty GreyscaleBiasProperty;

        /// <summary>
        /// Defines the <see cref="Greyscale"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty GreyscaleProperty;

        /// <summary>
        /// Defines the <see cref="ImageLibrary"/>  attached dependency property.
        /// </summary>
        public static readonly DependencyProperty ImageLibraryProperty;

        /// <summary>
        /// Defines the <see cref="Moniker"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MonikerProperty;

        /// <summary>
        /// Defines the <see cref="ScaleFactor"/>  attached dependency property.
        /// </summary>
        public static readonly DependencyProperty ScaleFactorProperty;

        /// <summary>
        /// Defines the <see cref="ActualDpi"/> dependency property private key.
        /// </summary>
        private static readonly DependencyPropertyKey ActualDpiPropertyKey;
        #endregion Dependency Properties

        #region Constructors
        /// <summary>
        /// Initializes static members of the <see cref="RsCrispImage"/> class.
        /// </summary>
        static RsCrispImage()
        {
            Type thisType = typeof(RsCrispImage);

            // Read-only registration: the public ActualDpiProperty can only be read, and writes
            // must go through this key. The default has to be a double literal (0.0), since a
            // boxed int would not match the registered type.
            ActualDpiPropertyKey = DependencyProperty.RegisterReadOnly(
                "ActualDpi",
                typeof(double),
                thisType,
                new PropertyMetadata(0.0));
            ActualDpiProperty = ActualDpiPropertyKey.DependencyProperty;

            GreyscaleProperty = DependencyProperty.Register(
                "Greyscale",
                typeof(bool),
                thisType);

            // The default bias is white with alpha 127 of 255, so it is roughly half opaque.
            FrameworkPropertyMetadata greyscaleMetadata = new FrameworkPropertyMetadata(Color.FromArgb(127, 255, 255, 255));
            GreyscaleBiasProperty = DependencyProperty.Register(
                "GreyscaleBias",
                typeof(Color),
                thisType,
                greyscaleMetadata);

            MonikerProperty = DependencyProperty.Register(
                "Moniker",
                typeof(ImageMoniker),
                thisType);

            // Inherits lets an ImageLibrary set once on any ancestor reach every RsCrispImage
            // below it that has no local value.
            FrameworkPropertyMetadata libraryMetadata =
                new FrameworkPropertyMetadata(
                    default(ImageLibrary),
                    FrameworkPropertyMetadataOptions.Inherits);
            ImageLibraryProperty = DependencyProperty.RegisterAttached(
                "ImageLibrary",
                typeof(ImageLibrary),
                thisType,
                libraryMetadata);

            // The cast is needed because WPF requires the default value's runtime type to match
            // the property type exactly. An int 1 would make the registration throw. The default
            // of 1 leaves pixels unscaled.
            FrameworkPropertyMetadata scaleMetadata =
                new FrameworkPropertyMetadata(
                    (double)1,
                    FrameworkPropertyMetadataOptions.Inherits);
            // Registered as attached and inherited, like ImageLibrary, so a container can set one
            // scale for a whole subtree.
            ScaleFactorProperty = DependencyProperty.RegisterAttached(
                "ScaleFactor",
                typeof(double),
                thisType,
                scaleMetadata);

            // Without this override the theme style lookup would resolve to the Image style
            // instead of one keyed to RsCrispImage.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(thisType, new FrameworkPropertyMetadata(thisType));
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// Gets or sets the actual DPI that the image is being rendered at.
        /// </summary>
        public double ActualDpi
        {
            get { return (double)GetValue(ActualDpiProperty); }
            // Writes must use the key; SetValue with ActualDpiProperty would throw because the
            // property is read-only.
            private set { SetValue(ActualDpiPropertyKey, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether everything (including any custom style) will be rendered in Greyscale.
        /// </summary>
        public bool Greyscale
        {
            get { return (bool)GetValue(GreyscaleProperty); }
            set { SetValue(GreyscaleProperty, value); }
        }

        /// <summary>
        /// Colour bias used when Greyscale is on. The default is half-transparent white (see the
        /// static constructor).
        /// </summary>
        public Color GreyscaleBias
        {
            get { return (Color)GetValue(GreyscaleBiasProperty); }
            set { SetValue(GreyscaleBiasProperty, value); }
        }

        /// <summary>
        /// Instance wrapper over the attached, inherited ImageLibrary property. Reading it can
        /// return a value inherited from an ancestor.
        /// </summary>
        public ImageLibrary ImageLibrary
        {
            get { return GetImageLibrary(this); }
            set { SetImageLibrary(this, value); }
        }

        /// <summary>
        /// Gets or sets the image to show within the control.
        /// </summary>
        public ImageMoniker Moniker
        {
            get { return (ImageMoniker)GetValue(MonikerProperty); }
            set { SetValue(MonikerProperty, value); }
        }

        /// <summary>
        /// The amount to scale each pixel by
        /// </summary>
        public double ScaleFactor
        {
            // Instance wrapper over the attached, inherited ScaleFactor property. Reading it can
            // return a value inherited from an ancestor.
            get { return GetScaleFactor(this); }
            set { SetScaleFactor(this, value); }
        }
        #endregion Properties

        #region Methods
        public static ImageLibrary GetImageLibrary(DependencyObject obj)
        {
            return (ImageLibrary)obj.GetValue(ImageLibraryProperty);
        }

        public static double GetScaleFactor(DependencyObject obj)
        {
            return (double)obj.GetValue(ScaleFactorProperty);
        }

        public static void SetImageLibrary(DependencyObject obj, ImageLibrary value)
        {
            obj.SetValue(ImageLibraryProperty, value);
        }

        public static void SetScaleFactor(DependencyObject obj, double value)
        {
            obj.SetValue(ScaleFactorProperty, value);
        }
        #endregion Methods
    } // LORVIVIO.Editor.Controls.RsCrispImage {Class}
} // LORVIVIO.Editor.Controls {Namespace}
