using System.Threading.Tasks;
using System.Windows.Media;
using LORVIVIO.Editor.UI.Media.Imaging;

namespace LORVIVIO.Editor.UI.Media.Imaging
{
    /// <summary>
    ///   When implemented, represents a resource for and icon object, handling how to correctly
    ///   retrieve the information needed to supply the icon layer with it's loaded icon.
    /// </summary>
    public abstract class IconResource
    {
        #region Constructors

        /// <summary>
        ///   Initialises a new instance of the <see cref="IconResource" /> class.
        /// </summary>
        protected IconResource()
        {
        }

        #endregion

        /// <summary>
        ///   Gets a value indicating whether this resource is used for a vector resource.
        /// </summary>
        public bool IsVectorResource { get; private set; }

        /// <summary>
        ///   Gets a value indicating whether this icon source has been optimized for a specific
        ///   size of image.
        /// </summary>
        public bool OptimizedForSize { get; private set; }

        /// <summary>
        ///   Gets a value indicating whether this icon source has been optimized for a certain
        ///   theme.
        /// </summary>
        public bool OptimizedForTheme { get; private set; }

        /// <summary>
        ///   Gets the size this icon resource has been optimized for.
        /// </summary>
        public int OptimizedSize { get; private set; }

        /// <summary>
        ///   Gets the theme this icon resource has been optimized for.
        /// </summary>
        public BaseTheme OptimizedTheme { get; private set; }

        /// <summary>
        /// Each resource kind produces its own frame for the requested size, theme and enabled
        /// state.
        /// </summary>
        public abstract Task<IconFrame> GetIconFrame(IconStore store, IconParameters parameters);

        /// <summary>
        /// The default ignores the brush and returns the same resource; only kinds that support
        /// recolouring override it.
        /// </summary>
        public virtual IconResource WithFill(Brush fill)
        {
            return this;
        }

        /// <summary>
        ///   Sets a value indicating whether this resource is used for a vector resource.
        /// </summary>
        /// <param name="vector">
        ///   True if this resource is used for a vector resource; otherwise, false.
        /// </param>
        protected void SetIsVectorResource(bool vector)
        {
            IsVectorResource = vector;
        }

        /// <summary>
        ///   Sets the optimized size for this resource.
        /// </summary>
        /// <param name="size">
        ///   The new optimized size for this resource.
        /// </param>
        protected void SetOptimization(int? size)
        {
            // A null size leaves the resource unoptimised and keeps any earlier setting.
            if (size != null)
            {
                SetOptimization(size.Value);
            }
        }

        /// <summary>
        ///   Sets the optimized size for this resource.
        /// </summary>
        /// <param name="size">
        ///   The new optimized size for this resource.
        /// </param>
        protected void SetOptimization(int size)
        {
            // Once set, the size flag cannot be cleared through these methods.
            OptimizedForSize = true;
            OptimizedSize = size;
        }

        /// <summary>
        ///   Sets the optimized theme for this resource.
        /// </summary>
        /// <param name="theme">
        ///   The new optimized theme for this resource.
        /// </param>
        protected void SetOptimization(BaseTheme? theme)
        {
            // A null theme leaves the theme optimisation unchanged.
            if (theme != null)
            {
                SetOptimization(theme.Value);
            }
        }

        /// <summary>
        ///   Sets the optimized theme for this resource.
        /// </summary>
        /// <param name="theme">
        ///   The new optimized theme for this resource.
        /// </param>
        protected void SetOptimization(BaseTheme theme)
        {
            OptimizedForTheme = true;
            OptimizedTheme = theme;
        }
    }
}
