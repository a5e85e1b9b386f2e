using System.Globalization;
using System.Threading;
using LORVIVIO.Editor.Controls;
using Xunit;

namespace LORVIVIO.Tests.EditorControls
{
    /// <summary>
    /// The text form of splitter lengths.
    /// </summary>
    public class SplitterLengthConverterTests
    {
        [Fact]
        public void FillLengthIsWrittenInTheGivenCulture()
        {
            // The machine culture writes a comma decimal separator; the text must still follow
            // the culture passed in, so it reads back as the same length.
            CultureInfo previous = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                SplitterLengthConverter converter = new SplitterLengthConverter();
                SplitterLength length = new SplitterLength(2.5, SplitterUnitType.Fill);

                string text = (string)converter.ConvertTo(null, CultureInfo.InvariantCulture, length, typeof(string));

                Assert.Equal("2.5*", text);
                Assert.Equal(length, converter.ConvertFrom(null, CultureInfo.InvariantCulture, text));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = previous;
            }
        }
    }
}
