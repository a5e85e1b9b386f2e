using System;
using System.Windows;

namespace LORVIVIO.Editor.UI.Data
{
    /// <summary>
    /// Provides a converter that can be used to convert between a <see cref="Boolean"/> and a
    /// <see cref="Visibility"/> value.
    /// </summary>
    public class BooleanToVisibilityConverter : BindingConverter<Boolean, Visibility>
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="BooleanToVisibilityConverter"/> class.
        /// </summary>
        public BooleanToVisibilityConverter()
        {
            // These are set in the constructor so that XAML can override either one. The defaults
            // are true gives Visible and false gives Collapsed.
            VisibilityOnFalse = Visibility.Collapsed;
            VisibilityOnTrue = Visibility.Visible;
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// Gets or sets the value that is returned when the <see cref="Boolean"/> that is being
        /// converted evaluates to false.
        /// </summary>
        /// <value>
        /// The value that is returned when the <see cref="Boolean"/> that is being converted
        /// evaluates to false; the default value is <see cref="Visibility.Collapsed"/>.
        /// </value>
        public Visibility VisibilityOnFalse { get; set; }

        /// <summary>
        /// Gets or sets the value that is returned when the <see cref="Boolean"/> that is being
        /// converted evaluates to true.
        /// </summary>
        /// <value>
        /// The value that is returned when the <see cref="Boolean"/> that is being converted
        /// evaluates to true; the default value is <see cref="Visibility.Visible"/>.
        /// </value>
        public Visibility VisibilityOnTrue { get; set; }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Converts back the supplied value to the <see cref="bool"/> representation.
        /// </summary>
        /// <param name="value">
        /// The value that is to be converted.
        /// </param>
        /// <returns>
        /// The value converted from the provided parameter.
        /// </returns>
        protected override bool ConvertBackOverride(Visibility value)
        {
            // Anything other than VisibilityOnTrue converts back to false. With the defaults,
            // Hidden gives false.
            return value == this.VisibilityOnTrue;
        }

        /// <summary>
        /// Converts the supplied value to the <see cref="Visibility"/> representation with the
        /// specified parameters provided.
        /// </summary>
        /// <param name="value">
        /// The value that is to be converted.
        /// </param>
        /// <param name="parameter">
        /// The parameters to use when converting.
        /// </param>
        /// <returns>
        /// The value converted from the provided parameters.
        /// </returns>
        protected override Visibility ConvertOverride(bool value, object parameter)
        {
            if (value)
            {
                // A parameter never affects the true case.
                return this.VisibilityOnTrue;
            }

            // A Visibility given as ConverterParameter replaces VisibilityOnFalse for this one
            // use, for example to choose Hidden. A string parameter does not match and is ignored.
            if (parameter is Visibility paramValue)
            {
                return paramValue;
            }

            return this.VisibilityOnFalse;
        }
        #endregion Methods
    } // LORVIVIO.Editor.UI.Data.BooleanToVisibilityConverter {Class}
} // LORVIVIO.Editor.UI.Data {Namespace}
