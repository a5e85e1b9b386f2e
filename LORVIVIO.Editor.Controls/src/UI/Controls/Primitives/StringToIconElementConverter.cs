using System;

namespace LORVIVIO.Editor.UI.Controls.Primitives
{
    /// <summary>
    /// When implemented, allows the LORVIVIO element menu items to convert a string based icon to a
    /// RsIconElement instance and back again.
    /// </summary>
    public abstract class StringToIconElementConverter
    {
        #region Methods
        /// <summary>
        /// Converts the specified <see cref="RsIconElement"/> instance back into its string based
        /// representation.
        /// </summary>
        /// <param name="element">
        /// The element image that should be converted back into its string form.
        /// </param>
        /// <returns>
        /// A value that represents the string form of the image.
        /// </returns>
        public String ConvertBack(RsIconElement element)
        {
            // Any exception from a derived converter is swallowed and reported as null, so a
            // faulty converter cannot break menu building.
            try
            {
                return this.ConvertBackOverride(element);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Attempts to convert the specified string into a <see cref="RsIconElement"/> instance.
        /// </summary>
        /// <param name="text">
        /// The string that is to be converted.
        /// </param>
        /// <returns>
        /// A <see cref="RsIconElement"/> instance that represents the specified string if that succeeded;
        /// otherwise, null.
        /// </returns>
        public RsIconElement Convert(String text)
        {
            try
            {
                return this.ConvertOverride(text);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the string to icon converter can convert to an icon
        /// element from the specified prefix.
        /// </summary>
        /// <param name="prefix">
        /// A value that identifies the prefix that can be used to determine whether the image can
        /// be converted.
        /// </param>
        /// <returns>
        /// True if the string to icon converter can convert to an icon element from the
        /// specified prefix; otherwise, false.
        /// </returns>
        public bool ShouldAttemptConversionFromPrefix(String prefix)
        {
            // A throwing override is treated as not able to convert, so callers can move on to
            // another converter.
            try
            {
                return this.ShouldAttemptConversionFromPrefixOverride(prefix);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// When overridden in a derived class, converts the specified
        /// <see cref="RsIconElement"/> instance back into its string based representation.
        /// </summary>
        /// <param name="element">
        /// The element image that should be converted back into its string form.
        /// </param>
        /// <returns>
        /// A value that represents the string form of the image.
        /// </returns>
        protected abstract String ConvertBackOverride(RsIconElement element);

        /// <summary>
        /// When overridden in a derived class, attempts to convert the specified string into a
        /// <see cref="RsIconElement"/> instance.
        /// </summary>
        /// <param name="text">
        /// The string that is to be converted.
        /// </param>
        /// <returns>
        /// A <see cref="RsIconElement"/> instance that represents the specified string if that succeeded;
        /// otherwise, null.
        /// </returns>
        protected abstract RsIconElement ConvertOverride(String text);

        /// <summary>
        /// When overridden in a derived class, gets a value indicating whether the
        /// string to icon converter can convert to an icon element from the
        /// specified prefix.
        /// </summary>
        /// <param name="prefix">
        /// A value that identifies the prefix that can be used to determine whether the image can
        /// be converted.
        /// </param>
        /// <returns>
        /// True if the string to icon converter can convert to an icon element from the
        /// specified prefix; otherwise, false.
        /// </returns>
        protected abstract bool ShouldAttemptConversionFromPrefixOverride(String prefix);
        #endregion
    } // LORVIVIO.Editor.UI.Controls.Primitives.StringToIconElementConverter {Class}
} // LORVIVIO.Editor.UI.Controls.Primitives {Namespace}
