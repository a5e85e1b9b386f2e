/*
 * Pins OneAtATime.ComputeHash to fixed 32-bit results for a few strings, so any change to the
 * function shows up as a failing case.
 */
using LORVIVIO.Base.Security.Cryptography;
using Xunit;

namespace LORVIVIO.Tests.Base.Security
{
    /// <summary>
    /// Names keyed by their one-at-a-time hash.
    /// </summary>
    public class OneAtATimeTests
    {
        [Theory]
        [InlineData("a", 0xca2e9442u)]
        [InlineData("The quick brown fox jumps over the lazy dog", 0x519e91f5u)]
        [InlineData("", 0u)]
        public void MatchesTheReferenceValues(string value, uint expected)
        {
            Assert.Equal(expected, OneAtATime.ComputeHash(value));
        }
    }
}
