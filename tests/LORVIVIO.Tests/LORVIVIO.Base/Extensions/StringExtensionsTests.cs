using System;
using LORVIVIO.Base.Extensions;
using Xunit;

namespace LORVIVIO.Tests.Base.Extensions
{
    /// <summary>
    /// The string helpers called in extension form.
    /// </summary>
    public class StringExtensionsTests
    {
        [Fact]
        public void NormalizePathUsesForwardSlashesAndKeepsTheName()
        {
            // A decomposed accent, as some file systems store names, stays as it is.
            Assert.Equal("art/maps/cafe\u0301.png", "art\\maps/cafe\u0301.png".NormalizePath());
        }
    }
}
