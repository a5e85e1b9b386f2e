using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using LORVIVIO.Editor.UI.Media;
using LORVIVIO.Editor.UI.Media.Imaging;

namespace LORVIVIO.Editor.UI.Controls.Primitives
{
    public abstract class IconSource : DependencyObject
    {
        #region Fields

        private bool _isVisible;

        #endregion // Fields

        #region Events

        internal event EventHandler OptimizationsChanged;

        internal event EventHandler VisualInvalidated;

        #endregion // Events

        #region Constructors

        /// <summary>
        /// Initialises a new instance of the <see cref="IconSource"/> class.
        /// </summary>
        protected IconSource()
        {
            // Sources start visible, so new overlays are drawn unless hidden.
            _isVisible = true;
        }

        #endregion // Constructors

        #region Properties

        internal bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                // Only a real change notifies listeners, avoiding reloads when the same value is
                // set.
                if (_isVisible != value)
                {
                    _isVisible = value;
                    this.InvalidateIconResources();
                }
            }
        }

        #endregion // Properties

        #region Methods

        /// <summary>
        /// Creates a new <see cref="IconSource"/> derived instance to when given the
        /// specified image source.
        /// </summary>
        /// <param name="source">
        /// The image source to use when the newly created class is asked for the icon
        /// resource.
        /// </param>
        /// <param name="allowThemeInversion">
        /// A value indicating whether theme inversion should be allowed.
        /// </param>
        public static IconSource Create(ImageSource source, bool allowThemeInversion)
        {
            // A null image gives a null source rather than a source with no frames.
            if (source == null)
            {
                return null;
            }

            return new ImageIconSource(source, allowThemeInversion);
        }

        /// <summary>
        /// Gets the icon resource based on the specified theme and size.
        /// </summary>
        /// <param name="theme">
        /// The theme for which to get the icon resource.
        /// </param>
        /// <param name="size">
        /// The size for which to get the icon resource.
        /// </param>
        /// <returns>
        /// An <see cref="IconResource"/> instance that represents the icon for the
        /// specified parameters.
        /// </returns>
        public abstract IconResource GetIconResource(BaseTheme theme, int size);

        /// <summary>
        /// Returns a value indicating whether theme inversion is allowed.
        /// </summary>
        /// <returns>
        /// A value indicating whether theme inversion is allowed.
        /// </returns>
        public abstract bool IsThemeInversionAllowed();

        internal void FireOptimizationsChangedEvent()
        {
            this.OptimizationsChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Invalidate the results returned in the <see cref="GetIconResource"/> method.
        /// </summary>
        protected void InvalidateIconResources()
        {
            // Listeners must ask again for the resource, because the one returned earlier may no
            // longer apply.
            this.VisualInvalidated?.Invoke(this, EventArgs.Empty);
        }

        #endregion // Methods

        #region Nested Types

        private class ImageIconSource : IconSource
        {
            #region Fields

            private readonly bool _allowThemeInversion;

            private readonly IconResource _resource;

            #endregion // Fields

            #region Constructors

            /// <summary>
            /// Initialises a new instance of the
            /// <see cref="ImageIconSource"/> class.
            /// </summary>
            /// <param name="source">
            /// The image source to use when the newly created class is asked for the icon
            /// resource.
            /// </param>
            /// <param name="allowThemeInversion">
            /// A value indicating whether theme inversion should be allowed.
            /// </param>
            public ImageIconSource(ImageSource source, bool allowThemeInversion)
            {
                _allowThemeInversion = allowThemeInversion;
                _resource = new ImageIconResource(source);
            }

            #endregion // Constructors

            #region Methods

            /// <summary>
            /// Gets the icon resource based on the specified theme and size.
            /// </summary>
            /// <param name="theme">
            /// The theme for which to get the icon resource.
            /// </param>
            /// <param name="size">
            /// The size for which to get the icon resource.
            /// </param>
            /// <returns>
            /// An <see cref="IconResource"/> instance that represents the icon for the
            /// specified parameters.
            /// </returns>
            public override IconResource GetIconResource(BaseTheme theme, int size)
            {
                // Theme and size are ignored; the same resource instance is always returned, so
                // the reference comparison sees no change between calls.
                return _resource;
            }

            public override bool IsThemeInversionAllowed()
            {
                return _allowThemeInversion;
            }

            #endregion // Methods

            #region Nested Types

            private class ImageIconResource : IconResource
            {
                #region Fields

                private readonly CachedBitmapFrame[] _frames;

                #endregion // Fields

                #region Constructors

                public ImageIconResource(ImageSource source)
                {
                    // Frames are decoded once when the source is created, with 256 passed as the
                    // size limit, and reused for every request.
                    _frames = NativeCodecImageDecoder.CreateFramesFromImageSource(source, 256);
                }

                #endregion // Constructors

                #region Methods

                public override Task<IconFrame> GetIconFrame(
                    IconStore store,
                    IconParameters parameters)
                {
                    // The best frame is picked from the DPI-scaled pixel size in the parameters,
                    // not the logical size.
                    CachedBitmapFrame optimalFrame = this.GetOptimalFrameForSize(parameters.Size);
                    IconFrame result = new IconFrame(optimalFrame);
                    IconThemeBackground themeBackground = parameters.ThemeBackground;
                    // Colour adaptation runs before greyscale, so a disabled icon is greyed from
                    // the adapted colours.
                    result = result.WithColourInversion(in themeBackground);
                    if (!parameters.Enabled)
                    {
                        result = result.AsGreyScale();
                    }

                    // Completes synchronously, so a render of an image-only icon can draw in the
                    // same pass.
                    return Task.FromResult(result);
                }

                private CachedBitmapFrame GetOptimalFrameForSize(int size)
                {
                    if (_frames.Length == 0)
                    {
                        // An image with no decoded frames gives an empty frame, which draws
                        // nothing.
                        return CachedBitmapFrame.Empty;
                    }

                    return _frames.GetOptimalForSize(
                            size,
                            (f) => Math.Max(f.Width, f.Height),
                            (f) => false);
                }

                #endregion // Methods
            } // ImageIconSource.ImageIconResource {Class}
            #endregion // Nested Types
        } // IconSource.ImageIconSource {Class}
        #endregion // Nested Types
    } // LORVIVIO.Editor.UI.Controls.Primitives.IconSource {Class}
} // LORVIVIO.Editor.UI.Controls.Primitives {Namespace}
