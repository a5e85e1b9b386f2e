/*
 * Covers three utility helpers. The first reads named values out of text by matching the text
 * against a $(token) mask. The second decides whether a path lies inside a folder. The third is
 * the DeleteFiles extension on a sequence of paths.
 */
using System;
using System.IO;
using LORVIVIO.TechArt.Interop.Microsoft.Utilities;
using LORVIVIO.TechArt.Utilities;
using Xunit;

namespace LORVIVIO.Tests.TechArt
{
    /// <summary>
    /// Values read out of text by a mask, paths inside folders, and file clean-up.
    /// </summary>
    public class UtilitiesTests
    {
        [Fact]
        public void MaskTokensAreReadFromMatchingTextOnly()
        {
            // The literal parts of the mask must match exactly, and the token captures the text
            // between them, 4711. Text whose literal part differs, "submitted" instead of
            // "created", throws FormatException.
            Assert.Equal("4711", TokenUtilities.ExtractTokens("Change 4711 created.", "Change $(changelist_number) created.")["changelist_number"]);
            Assert.Throws<FormatException>(() => TokenUtilities.ExtractTokens("Change 4711 submitted.", "Change $(changelist_number) created."));
        }

        [Fact]
        public void PathIsWithinFolderOnlyBelowAWholeFolderName()
        {
            // Case, slash direction and a trailing separator do not matter. A sibling folder whose
            // name only starts with techart does not count as inside it.
            Assert.True(PathUtilities.IsFilePathWithinDirectory(@"X:\TechArt\main\bin", @"x:/techart/"));
            Assert.False(PathUtilities.IsFilePathWithinDirectory(@"x:\techart_old\main", @"x:\techart"));
        }

        [Fact]
        public void DeleteFilesClearsReadOnlyAndSkipsMissingFiles()
        {
            String path = Path.GetTempFileName();
            File.SetAttributes(path, FileAttributes.ReadOnly);

            // The temp file is read-only and the second path never exists. A call that returns and
            // leaves no file shows that DeleteFiles clears the attribute and passes over the
            // absent file.
            new[] { path, path + ".missing" }.DeleteFiles(true, false, null);

            Assert.False(File.Exists(path));
        }
    }
}
