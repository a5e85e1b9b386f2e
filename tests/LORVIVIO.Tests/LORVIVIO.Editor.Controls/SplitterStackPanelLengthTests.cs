/*
 * Checks SplitterStackPanelLengthConverter, which turns layout length text or numbers into
 * SplitterStackPanelLength values and turns them back into text.
 */
using System;
using System.Globalization;
using LORVIVIO.Editor.UI.Controls;
using Xunit;

namespace LORVIVIO.Tests.EditorControls
{
    /// <summary>
    /// The text form of docking layout lengths, as layouts are saved and read back.
    /// </summary>
    public class SplitterStackPanelLengthTests
    {
        [Fact]
        public void TextRoundTripsThroughTheConverter()
        {
            SplitterStackPanelLengthConverter converter = new SplitterStackPanelLengthConverter();
            // Each case is a piece of text, whether it is a fill length, and its value. A lone
            // star means fill with value 1, "3*" means fill with 3, and a plain number is not a
            // fill length.
            var cases = new[]
            {
                Tuple.Create("*", true, 1.0),
                Tuple.Create("3*", true, 3.0),
                Tuple.Create("2.5", false, 2.5),
            };

            foreach (var item in cases)
            {
                SplitterStackPanelLength length = (SplitterStackPanelLength)converter.ConvertFrom(null, CultureInfo.InvariantCulture, item.Item1);
                Assert.Equal(item.Item2, length.IsFill);
                Assert.Equal(item.Item3, length.Value);
                // Converting back must give exactly the original text, so a lone star is not
                // written as "1*".
                Assert.Equal(item.Item1, converter.ConvertTo(null, CultureInfo.InvariantCulture, length, typeof(string)));
            }
        }

        [Fact]
        public void NumbersGiveStretchLengthsAndNaNBecomesOne()
        {
            SplitterStackPanelLengthConverter converter = new SplitterStackPanelLengthConverter();
            // A number rather than text gives a stretch length, and NaN is read as 1.
            SplitterStackPanelLength length = (SplitterStackPanelLength)converter.ConvertFrom(null, CultureInfo.InvariantCulture, double.NaN);

            Assert.True(length.IsStretch);
            Assert.Equal(1.0, length.Value);
        }

        [Fact]
        public void TextThatIsNoNumberBeforeTheStarIsRejected()
        {
            SplitterStackPanelLengthConverter converter = new SplitterStackPanelLengthConverter();

            // A star after text that is not a number gives FormatException. A value of a type the
            // converter does not handle, here a bool, gives NotSupportedException.
            Assert.Throws<FormatException>(() => converter.ConvertFrom(null, CultureInfo.InvariantCulture, "wide*"));
            Assert.Throws<NotSupportedException>(() => converter.ConvertFrom(null, CultureInfo.InvariantCulture, true));
        }
    }
}
