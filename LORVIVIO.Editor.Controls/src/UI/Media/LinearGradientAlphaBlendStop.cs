using System.Windows.Media;

namespace LORVIVIO.Editor.UI.Media
{
    /// <summary>
    /// Represents a stop that will create a colour from two colour and then apply an alpha blend.
    /// </summary>
    public class LinearGradientAlphaBlendStop : LinearGradientStopBase
    {
        #region Fields

        /// <summary>
        /// A private reference to the backing resource collection for this instance.
        /// </summary>
        private readonly AlphaBlendColourResource _resource;
        #endregion

        #region Constructors

        /// <summary>
        /// Initialises a new instance of the <see cref="LinearGradientAlphaBlendStop"/> class.
        /// </summary>
        public LinearGradientAlphaBlendStop()
        {
            // Each stop owns its own blend resource; the properties below only forward to it.
            _resource = new AlphaBlendColourResource();
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the alpha value to use for the blending.
        /// </summary>
        public byte Alpha
        {
            get { return _resource.Alpha; }
            set { _resource.Alpha = value; }
        }

        /// <summary>
        /// Gets or sets the background colour to use for this instance. This has priority over
        /// the one set on the background id property.
        /// </summary>
        public Color? Background
        {
            get { return _resource.Background; }
            set { _resource.Background = value; }
        }

        /// <summary>
        /// Gets or sets the resource id for the background colour to use.
        /// </summary>
        public ThemeResourceId BackgroundId
        {
            get { return _resource.BackgroundId; }
            set { _resource.BackgroundId = value; }
        }

        /// <summary>
        /// Gets or sets the foreground colour to use for this instance. This has priority over
        /// the one set on the foreground id property.
        /// </summary>
        public Color? Foreground
        {
            get { return _resource.Foreground; }
            set { _resource.Foreground = value; }
        }

        /// <summary>
        /// Gets or sets the resource id for the foreground colour to use.
        /// </summary>
        public ThemeResourceId ForegroundId
        {
            get { return _resource.ForegroundId; }
            set { _resource.ForegroundId = value; }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Retrieves the colour that represents this stop using the specified resource lookup.
        /// </summary>
        /// <param name="lookup">
        /// The lookup that can be used to retrieve resources like text or background brushes.
        /// </param>
        /// <returns>
        /// The colour that represents this stop.
        /// </returns>
        public override Color GetColour(IColourResourceLookup lookup)
        {
            // The blend is recomputed on every call; nothing is cached per stop.
            return _resource.GetColourAndBrush(lookup).Colour;
        }
        #endregion
    }
} // LORVIVIO.Editor.UI.Media
