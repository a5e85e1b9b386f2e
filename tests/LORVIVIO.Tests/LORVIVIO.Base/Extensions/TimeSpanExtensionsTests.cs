/*
 * Checks that durations are written with only their non-zero days, hours, minutes and seconds,
 * largest unit first, with singular words for one, and as "0 seconds" when every part is zero.
 */
using System;
using LORVIVIO.Base.Extensions;
using Xunit;

namespace LORVIVIO.Tests.Base.Extensions
{
    /// <summary>
    /// Durations written for the console log's context timings.
    /// </summary>
    public class TimeSpanExtensionsTests
    {
        [Theory]
        [InlineData(0, 0, 0, 0, "0 seconds")]
        [InlineData(0, 1, 2, 3000, "1 hour 2 minutes 3 seconds")]
        [InlineData(2, 0, 0, 1000, "2 days 1 second")]
        public void WritesNonZeroPartsLargestFirst(int days, int hours, int minutes, int milliseconds, String expected)
        {
            // The seconds argument is 0, so whole seconds come only from the milliseconds: 3000 ms
            // is written as 3 seconds.
            Assert.Equal(expected, new TimeSpan(days, hours, minutes, 0, milliseconds).ToHumanReadableString());
        }
    }
}
