/*
 * Checks the Filename path helpers and the FileTypeUtils extension mapping. The cases cover
 * splitting names at the first period, mapping extensions to file types, building platform
 * extensions, translating game paths into pipeline paths, comparing paths, and building nested
 * GUID folders.
 */
using System;
using System.IO;
using Xunit;

namespace LORVIVIO.Tests.PlatformFiles
{
    using LORVIVIO.Platform;

    public class FilenameTests
    {
        [Fact]
        public void BasenameAndExtensionsSplitAtTheFirstPeriod()
        {
            // Everything after the first period is extension, so "a.ifp.sca" has the base name
            // "a".
            Assert.Equal("a", Filename.GetBasename("data/a.ifp.sca"));
            Assert.Equal(".sca.zip", Filename.GetFullExtension("data/c.sca.zip"));
            Assert.Equal(String.Empty, Filename.GetFullExtension("data/c"));
            // Extensions come back from the last one to the first.
            Assert.Equal(new[] { ".zip", ".sca", ".ifp" }, Filename.GetExtensions("data/c.ifp.sca.zip"));
        }

        [Fact]
        public void FileTypesFollowTheExtensionPatterns()
        {
            Assert.Equal(new[] { FileType.ZipArchive, FileType.Drawable }, Filename.GetFileTypes("export/asset1.idr.zip"));
            Assert.Equal(new[] { FileType.Metadata }, Filename.GetFileTypes("asset1.meta"));
            // ".tcs" is a texture specification, not a C# script ([a-s|u-z]cs leaves out "t").
            Assert.Equal(new[] { FileType.TexturePipelineSpecification }, Filename.GetFileTypes("a.tcs"));
            Assert.Equal(new[] { FileType.CSharpScriptObject }, Filename.GetFileTypes("a.ycs"));
            Assert.Equal(new[] { FileType.Unknown }, Filename.GetFileTypes("a.txt"));
        }

        [Fact]
        public void PlatformExtensionsReplaceTheQuestionMark()
        {
            Assert.Equal("xdr", FileTypeUtils.CreateExtensionForPlatform(FileType.Drawable, Platform.Xbox360));
            Assert.Equal("idr", FileTypeUtils.GetExportExtension(FileType.Drawable));
            Assert.Null(FileTypeUtils.CreateExtensionForPlatform(FileType.Texture, Platform.PS4));
        }

        [Fact]
        public void BoundsDictionaryAndNavmeshKeepTheirOwnExtensions()
        {
            Assert.Equal("ibd", FileTypeUtils.GetExportExtension(FileType.BoundsDictionary));
            Assert.Equal("inv", FileTypeUtils.GetExportExtension(FileType.Navmesh));
        }

        [Fact]
        public void GameFilenamesMapToPipelineFilenames()
        {
            // The "common:" device becomes "$(build)/common", and the whole path is lowercased.
            Assert.Equal("$(build)/common/data/a.zip", Filename.GameToPipelineFilename("Common:/data/A.zip"));
            Assert.Equal("$(target)/levels/x.rpf/content", Filename.GameToPipelineFilename("platform:/levels/x.rpf/content"));
            // A drive letter that is not a known device is only lowercased.
            Assert.Equal("x:/other/file.txt", Filename.GameToPipelineFilename("X:/Other/File.txt"));
        }

        [Fact]
        public void VaultAssetPathsPassThroughGetFullPaths()
        {
            Assert.True(Filename.IsVaultAssetPath("Asset:/Project/Thing"));
            // A vault asset path passes through unchanged, and the empty entry is dropped from the
            // result.
            Assert.Equal(new[] { "Asset:/Project/Thing" }, Filename.GetFullPaths(new[] { "Asset:/Project/Thing", "" }));
            // The comparison resolves ".." and ignores case, so "a/../b.txt" matches the full path
            // of "B.TXT".
            Assert.True(Filename.ComparePaths("a/../b.txt", Path.GetFullPath("B.TXT")));
        }

        [Fact]
        public void SiblingFolderSharingTheRootsNameIsNotASubPath()
        {
            // "data2" begins with the text "data" but is a different folder, so it is not a
            // subpath.
            Assert.False(Filename.IsSubPath(Path.Combine("data2", "a.txt"), "data"));
            Assert.True(Filename.IsSubPath(Path.Combine("data", "a.txt"), "data"));
        }

#pragma warning disable CS0618 // Filename.GetGuidPath is obsolete but still hands on to LocalPath.
        [Fact]
        public void GuidPathNestsFoldersFromTheLeadingHexDigits()
        {
            Guid guid = new Guid("3f2a90c1-0000-4000-8000-000000000001");
            // By default the GUID's first three hex pairs, "3f", "2a" and "90", become nested
            // folders under root.
            Assert.Equal(Path.Combine("root", "3f", "2a", "90", guid + ".meta"), Filename.GetGuidPath("root", guid, ".meta"));
            // A depth of 1 gives only "3f"; the root's trailing separator does not double up, and
            // an empty extension leaves the bare GUID as the name.
            Assert.Equal(Path.Combine("root", "3f", guid.ToString()), Filename.GetGuidPath("root" + Path.DirectorySeparatorChar, guid, "", 1));
        }
#pragma warning restore CS0618
    }
}
