namespace LORVIVIO.Editor.Controls.Converters
{
    /// <summary>
    /// Converts from a guid to a string that shows the last few digits found in the guid.
    /// </summary>
    public class GuidToLastFewDigitsConverter : ValueConverter<System.Guid, string>
    {
        /// <summary>
        /// Gets or sets the string format to use when converting the guid to string to get the last
        /// few digits from.
        /// </summary>
        public string GuidStringFormat { get; set; } = "N";

        /// <summary>
        /// Gets or sets the number of digits to show from the end of the string.
        /// </summary>
        public int DigitsToKeep { get; set; } = 12;

        /// <summary>
        /// Converts the specified guid value to a string holding its last few digits.
        /// </summary>
        /// <param name="value">
        /// The value produced by the binding source.
        /// </param>
        /// <returns>
        /// The last few digits of the formatted guid.
        /// </returns>
        protected override string ConvertOverride(System.Guid value)
        {
            string guidAsString = value.ToString(GuidStringFormat);
            // DigitsToKeep must not exceed the length of the formatted text. The "N" format gives
            // 32 characters, so the default of 12 keeps the last 12. A larger count, or a negative
            // one, throws.
            return guidAsString.Substring(guidAsString.Length - DigitsToKeep);
        }
    }
}
