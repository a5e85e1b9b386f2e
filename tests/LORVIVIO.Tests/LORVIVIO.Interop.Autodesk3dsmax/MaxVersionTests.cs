/*
 * Checks what MaxVersion's extension methods derive from a 3ds Max version value, the per-user
 * plugin path lookup, and that the MaxScript interface reflects into a WCF service contract.
 */
using System;
using System.ServiceModel.Description;
using LORVIVIO.Interop.Autodesk3dsmax;
using LORVIVIO.Interop.Autodesk3dsmax.MaxScriptComm;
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
            // The registry key carries a version number rather than the year. The bool picks the
            // key for one bitness, and UserConfigPath(false) yields the 32-bit folder name.
            Assert.Equal(@"Software\Autodesk\3dsmax\16.0", version.RegistryKey(true));
            Assert.Equal("max2014", version.ToolPath());
            Assert.EndsWith(@"Autodesk\3dsmax\2014 - 32bit", version.UserConfigPath(false));
            Assert.StartsWith(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), version.UserConfigPath(true));
            // None has no tool path, so the lookup throws instead of returning a value.
            Assert.Throws<ArgumentException>(() => MaxVersion.None.ToolPath());
        }

        [Fact]
        public void VersionNeverRunByThisUserHasNoPluginPaths()
        {
            // No user registry key exists for this version here.
            Assert.Empty(Autodesk3dsmax.GetAdditionalPluginPaths(MaxVersion.Autodesk3dsmax2014, true));
        }

        [Fact]
        public void MaxScriptContractLoads()
        {
            ContractDescription contract = ContractDescription.GetContract(typeof(IMaxScriptComm));
            // GetContract throws if the interface is not a valid service contract. The count pins
            // the number of operations it declares.
            Assert.Equal(9, contract.Operations.Count);
        }
    }
}
