using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace LORVIVIO.Editor.Controls.Helpers
{
    /// <summary>
    /// The inputs for turning a bitmap into its themed form: the bitmap, the background it is
    /// shown on, and how a disabled bitmap is greyed.
    /// </summary>
    internal class ThemeBitmapArguments
    {
        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="ThemeBitmapArguments"/> class.
        /// </summary>
        /// <param name="input">
        /// The bitmap to theme.
        /// </param>
        public ThemeBitmapArguments(BitmapSource input)
        {
            this.Input = input;
            this.Enabled = true;
        }
        #endregion // Constructors

        #region Properties
        /// <summary>
        /// Gets the bitmap to theme.
        /// </summary>
        public BitmapSource Input { get; }

        /// <summary>
        /// Gets or sets the colour of the background the bitmap is shown on.
        /// </summary>
        public Color Background { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the bitmap is shown as enabled.
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Gets or sets the colour a disabled bitmap is greyed towards.
        /// </summary>
        public Color Bias { get; set; }
        #endregion // Properties
    } // LORVIVIO.Editor.Controls.Helpers.ThemeBitmapArguments {Class}
} // LORVIVIO.Editor.Controls.Helpers {Namespace}
