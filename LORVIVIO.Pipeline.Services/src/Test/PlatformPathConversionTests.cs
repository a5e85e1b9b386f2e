/*
 * Checks that ConvertAndRemapFilenameToPlatform maps export-side asset paths to per-platform build
 * paths for PS3 and Xbox 360. Each expected path is the branch's expanded $(build) directory, then
 * a platform folder, then the base name with a platform-specific extension. The configuration
 * comes from ConfigFactory.CreateConfig, so results depend on the default branch's targets and
 * build root.
 */
using System;
using NUnit.Framework;
using System.IO;

using LORVIVIO.Configuration;
using LORVIVIO.Platform;
using LORVIVIO.Pipeline.Services.Platform;

namespace LORVIVIO.Pipeline.Services.Test
{
    [TestFixture]
    public class PlatformPathConversionTests
    {
        [Test]
        public void Test1()
        {
            IConfig config = ConfigFactory.CreateConfig();
            IBranch branch = config.Project.DefaultBranch;

            ITarget ps3PlatformTarget = branch.Targets[LORVIVIO.Platform.Platform.PS3];
            ITarget xbox360PlatformTarget = branch.Targets[LORVIVIO.Platform.Platform.Xbox360];

            // All inputs share the export folder and the base name asset1, and only the extension
            // varies. The source folder appears in no expected result, so the conversion is
            // expected to drop it entirely.
            string rpfFilename = @"x:\gta5\assets\export\asset1.rpf";
            string rpfZipFilename = @"x:\gta5\assets\export\asset1.idr.zip";
            string rpfResourceFilename = @"x:\gta5\assets\export\asset1.idr";
            string metadataFilename = @"x:\gta5\assets\export\asset1.meta";
            string metadataPsoFilename = @"x:\gta5\assets\export\asset1.pso.meta";
            // $(build) is expanded through the branch environment, so the expectations follow
            // whatever build root the branch defines.
            string buildPath = branch.Environment.Subst("$(build)");

            string ps3RpfFilename = PlatformPathConversion.ConvertAndRemapFilenameToPlatform(ps3PlatformTarget, rpfFilename);
            string ps3RpfZipFilename = PlatformPathConversion.ConvertAndRemapFilenameToPlatform(ps3PlatformTarget, rpfZipFilename);
            string ps3RpfResourceFilename = PlatformPathConversion.ConvertAndRemapFilenameToPlatform(ps3PlatformTarget, rpfResourceFilename);
            string ps3MetadataFilename = PlatformPathConversion.ConvertAndRemapFilenameToPlatform(ps3PlatformTarget, metadataFilename);
            string ps3MetadataPsoFilename = PlatformPathConversion.ConvertAndRemapFilenameToPlatform(ps3PlatformTarget, metadataPsoFilename);

            // Worked case: with build root B, asset1.rpf on PS3 is expected at B\ps3\asset1.rpf,
            // keeping its extension.
            Assert.AreEqual(Path.Combine(buildPath, "ps3", Path.ChangeExtension("asset1", ".rpf")), ps3RpfFilename);
            // Both asset1.idr.zip and asset1.idr are expected to become asset1.cdr, so the .zip
            // suffix and the .idr extension are both replaced. Likewise, .meta becomes .cmt and
            // .pso.meta becomes .pso.
            Assert.AreEqual(Path.Combine(buildPath, "ps3", Path.ChangeExtension("asset1", ".cdr")), ps3RpfZipFilename);
            Assert.AreEqual(Path.Combine(buildPath, "ps3", Path.ChangeExtension("asset1", ".cdr")), ps3RpfResourceFilename);
            Assert.AreEqual(Path.Combine(buildPath, "ps3", Path.ChangeExtension("asset1", ".cmt")), ps3MetadataFilename);
            Assert.AreEqual(Path.Combine(buildPath, "ps3", Path.ChangeExtension("asset1", ".pso")), ps3MetadataPsoFilename);

            string xbox360RpfFilename = PlatformPathConversion.ConvertAndRemapFilenameToPlatform(xbox360PlatformTarget, rpfFilename);
            string xbox360RpfZipFilename = PlatformPathConversion.ConvertAndRemapFilenameToPlatform(xbox360PlatformTarget, rpfZipFilename);
            string xbox360RpfResourceFilename = PlatformPathConversion.ConvertAndRemapFilenameToPlatform(xbox360PlatformTarget, rpfResourceFilename);
            string xbox360MetadataFilename = PlatformPathConversion.ConvertAndRemapFilenameToPlatform(xbox360PlatformTarget, metadataFilename);
            string xbox360MetadataPsoFilename = PlatformPathConversion.ConvertAndRemapFilenameToPlatform(xbox360PlatformTarget, metadataPsoFilename);

            Assert.AreEqual(Path.Combine(buildPath, "xbox360", Path.ChangeExtension("asset1", ".rpf")), xbox360RpfFilename);
            // Xbox 360 uses the same layout with an xbox360 folder, expecting .xdr for resources
            // and .xmt for metadata. Archives keep .rpf and PSO metadata becomes .pso, the same as
            // on PS3.
            Assert.AreEqual(Path.Combine(buildPath, "xbox360", Path.ChangeExtension("asset1", ".xdr")), xbox360RpfZipFilename);
            Assert.AreEqual(Path.Combine(buildPath, "xbox360", Path.ChangeExtension("asset1", ".xdr")), xbox360RpfResourceFilename);
            Assert.AreEqual(Path.Combine(buildPath, "xbox360", Path.ChangeExtension("asset1", ".xmt")), xbox360MetadataFilename);
            Assert.AreEqual(Path.Combine(buildPath, "xbox360", Path.ChangeExtension("asset1", ".pso")), xbox360MetadataPsoFilename);
        }
    }
}
