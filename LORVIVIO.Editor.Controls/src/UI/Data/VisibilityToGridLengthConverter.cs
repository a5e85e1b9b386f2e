using System.ComponentModel;
using System.Windows;
using System.Windows.Markup;

namespace LORVIVIO.Editor.UI.Data
{
    /// <summary>
    /// Provides a converter that can be used to convert between a <see cref="Visibility"/> value
    /// and a <see cref="GridLength"/> value.
    /// </summary>
    public class VisibilityToGridLengthConverter : BindingConverter<Visibility, GridLength>
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="VisibilityToGridLengthConverter"/> class.
        /// </summary>
        public VisibilityToGridLengthConverter()
        {
            // Visible and Hidden both default to one star, so by default Hidden keeps its space,
            // just as Hidden does in layout.
            this.GridLengthVisible = new GridLength(1.0d, GridUnitType.Star);
            this.GridLengthHidden = new GridLength(1.0d, GridUnitType.Star);
            // Collapsed defaults to zero pixels, so the row or column takes up no space.
            this.GridLengthCollapsed = new GridLength(0.0d, GridUnitType.Pixel);
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// Gets or sets the value which is to be used when using this converter with a value
        /// <see cref="Visibility.Collapsed"/>.
        /// </summary>
        public GridLength GridLengthCollapsed { get; set; }

        /// <summary>
        /// Gets or sets the value which is to be used when using this converter with a value
        /// <see cref="Visibility.Hidden"/>.
        /// </summary>
        public GridLength GridLengthHidden { get; set; }

        /// <summary>
        /// Gets or sets the value which is to be used when using this converter with a value
        /// <see cref="Visibility.Visible"/>.
        /// </summary>
        public GridLength GridLengthVisible { get; set; }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Converts the supplied value to the <see cref="GridLength"/> representation.
        /// </summary>
        /// <param name="value">
        /// The value that is to be converted.
        /// </param>
        /// <returns>
        /// The value converted from the supplied top a <see cref="GridLength"/> value.
        /// </returns>
        protected override GridLength ConvertOverride(Visibility value)
        {
            switch (value)
            {
                case Visibility.Visible:
                    return GridLengthVisible;
                case Visibility.Hidden:
                    return GridLengthHidden;
                case Visibility.Collapsed:
                    return GridLengthCollapsed;
                default:
                    // A Visibility value cast from an undefined integer throws instead of choosing
                    // a length.
                    throw new InvalidEnumArgumentException(nameof(Visibility), (int)value, value.GetType());
            }
        }
        #endregion Methods
    } // LORVIVIO.Editor.UI.Data.VisibilityToGridLengthConverter {Class}
} // LORVIVIO.Editor.UI.Data {Namespace}
