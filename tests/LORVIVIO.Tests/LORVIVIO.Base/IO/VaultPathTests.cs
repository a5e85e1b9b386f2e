/*
 * Vault paths are "scheme:" plus "//" and '/'-separated segments. AssetPathBuilder lays out
 * project, branch, pack, "levels", level and area code in that order. AssetPathParser splits a
 * path back into those parts, reading one segment for the "core" pack and two for any other pack.
 * The strict parser and the builder reject malformed segments, the constructor tidies separators,
 * and the migrator inserts the core pack into paths that have none.
 */
using System;
using LORVIVIO.Base.IO;
using Xunit;

namespace LORVIVIO.Tests.Base.IO
{
    /// <summary>
    /// Vault asset paths built by AssetPathBuilder and read back by AssetPathParser.
    /// </summary>
    public class VaultPathTests
    {
        [Fact]
        public void BuilderPathsParseBackIntoTheirParts()
        {
            AssetPathBuilder builder = new AssetPathBuilder("proj", "dev", "city");
            VaultPath areaCode = builder.CreateAreaCodeAssetPath("north/docks");

            // The builder uses the "asset" scheme, inserts the "core" pack, and puts
            // "levels/<level>/area_codes/" in front of the given area code path.
            Assert.Equal("asset://proj/dev/core/levels/city/area_codes/north/docks", areaCode.FullPath);
            AssetPathParser parser = new AssetPathParser(areaCode);
            Assert.Equal("proj", parser.Project);
            Assert.Equal("dev", parser.Branch);
            Assert.Equal("core", parser.DlcPack);
            Assert.Equal("city", parser.Level);
            // The area code part keeps a leading "//", so it is itself written in vault path form.
            Assert.Equal("//north/docks", parser.AreaCodePath);
            Assert.Equal("asset://proj/dev/core/levels/city", parser.LevelPath.FullPath);
        }

        [Fact]
        public void NonCoreDlcPackTakesTwoSegments()
        {
            // CreateAssetsPath takes the "//..." form without a scheme.
            AssetPathParser parser = new AssetPathParser(VaultPath.CreateAssetsPath("//proj/dev/dlc/pack1/levels/city"));

            Assert.Equal("dlc/pack1", parser.DlcPack);
            Assert.Equal("city", parser.Level);
            // DlcPath stops after the two pack segments.
            Assert.Equal("//proj/dev/dlc/pack1", parser.DlcPath.Path);
        }

        /// <summary>
        /// The cases show that a leading "//" is needed (one slash fails), that a scheme prefix is
        /// optional, and that segments may hold letters, digits, '_', '-' and '.'. Empty segments,
        /// a trailing slash, spaces, a ".." segment and a path with no segment all fail.
        /// </summary>
        [Theory]
        [InlineData("//a/b_c-1/x.y", true)]
        [InlineData("blueprint://a/b", true)]
        [InlineData("//a//b", false)]
        [InlineData("//a/b/", false)]
        [InlineData("//a/b c", false)]
        [InlineData("/a/b", false)]
        [InlineData("//a/../b", false)]
        [InlineData("//", false)]
        public void StrictFormat(String path, bool valid)
        {
            VaultPath result;
            Assert.Equal(valid, VaultPath.TryParsePathStrict(path, out result));
            // On failure the out value is null, not a partial path.
            Assert.Equal(valid, result != null);
        }

        [Fact]
        public void BuilderRejectsPathsOutsideTheStrictFormat()
        {
            AssetPathBuilder builder = new AssetPathBuilder("proj", "dev", "city");

            // A space is outside the strict format, so Create throws. The Try form reports an
            // empty segment by returning false.
            Assert.Throws<FormatException>(() => builder.CreateAreaCodeAssetPath("north docks"));
            VaultPath ignored;
            Assert.False(builder.TryCreateAreaCodeAssetPath("north//docks", out ignored));
        }

        [Fact]
        public void ConstructorNormalisesSeparators()
        {
            // The relative part is added to the base path. Backslashes become '/', and doubled and
            // trailing separators are removed.
            VaultPath path = new VaultPath(VaultPath.CreateAssetsPath("//proj/dev/"), "core\\levels//city/");

            Assert.Equal("//proj/dev/core/levels/city", path.Path);
            Assert.Equal(new[] { "proj", "dev", "core", "levels", "city" }, path.Segments);
            // A path without the leading "//" is refused by the constructor.
            Assert.Throws<ArgumentException>(() => new VaultPath("asset", "proj/dev"));
        }

        [Fact]
        public void ObsoletePathsGainTheCorePack()
        {
            // A path with no pack between branch and "levels" gets "core" inserted there, and its
            // scheme is kept.
            VaultPath migrated = AssetPathMigrator.UpdateObsoletePath(new VaultPath("blueprint", "//proj/dev/levels/city"));
            Assert.Equal("blueprint://proj/dev/core/levels/city", migrated.FullPath);

            VaultPath current = VaultPath.CreateAssetsPath("//proj/dev/dlc/pack1/levels/city");
            // A path that already has a pack is returned as the same instance, not a copy.
            Assert.Same(current, AssetPathMigrator.UpdateObsoletePath(current));
        }
    }
}
