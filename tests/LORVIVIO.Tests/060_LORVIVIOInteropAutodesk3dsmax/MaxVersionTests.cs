using System;
using LORVIVIO.Interop.Autodesk3dsmax;
using Xunit;

namespace LORVIVIO.Tests.InteropAutodesk3dsmax
{
    public class MaxVersionTests
    {
        [Fact]
        public void VersionAttributesGiveKeysAndPathsPerBitness()
        {
            MaxVersion version = MaxVersion.Autodesk3dsmax2014;
            Assert.Equal("3dsmax 2014", version.GetDisplayName());
            Assert.Equal(@"Software\Autodesk\3dsmax\16.0", version.RegistryKey(true));
            Assert.Equal("max2014", version.ToolPath());
            Assert.EndsWith(@"Autodesk\3dsmax\2014 - 32bit", version.UserConfigPath(false));
            Assert.StartsWith(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), version.UserConfigPath(true));
            Assert.Throws<ArgumentException>(() => MaxVersion.None.ToolPath());
        }
    }
}
