/*
 * Runs the ClearCache program's entry point against the shared test toolsroot and checks that it
 * empties the project's cache folder, nested folders and read-only files included, while keeping
 * the folder itself.
 */
using System;
using System.IO;
using System.Reflection;
using LORVIVIO.Tests.Configuration;
using Xunit;

namespace LORVIVIO.Tests.ClearCache
{
    /// <summary>
    /// Runs the program's entry point on the toolsroot project's cache directory.
    /// </summary>
    [Collection("RS_TOOLSROOT")]
    public class ClearCacheTests
    {
        /// <summary>
        /// The test collection stops other RS_TOOLSROOT tests from running at the same time, since
        /// the environment variable is process-wide.
        /// </summary>
        [Fact]
        public void NestedFilesAndFoldersAreDeletedButTheCacheFolderStays()
        {
            string cache = Path.Combine(ToolsRoot.Directory, "project", "cache");
            Directory.CreateDirectory(Path.Combine(cache, "convert", "dev"));
            File.WriteAllText(Path.Combine(cache, "a.txt"), "a");
            File.WriteAllText(Path.Combine(cache, "convert", "dev", "b.txt"), "b");
            // A read-only file checks that the clear also removes files carrying that attribute.
            File.SetAttributes(Path.Combine(cache, "a.txt"), FileAttributes.ReadOnly);

            string saved = Environment.GetEnvironmentVariable("RS_TOOLSROOT");
            Environment.SetEnvironmentVariable("RS_TOOLSROOT", ToolsRoot.Directory);
            try
            {
                // Main is static and non-public, so it is reached through reflection; throwOnError
                // makes a missing assembly or type fail the test at once.
                MethodInfo main = Type.GetType("LORVIVIO.Pipeline.ClearCache.Program, LORVIVIO.Pipeline.ClearCache", true)
                    .GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic);
                // An exit code of 0 from Main is expected when the clear succeeds.
                Assert.Equal(0, (int)main.Invoke(null, new object[] { new string[0] }));
                Assert.True(Directory.Exists(cache));
                Assert.Empty(Directory.GetFileSystemEntries(cache));
            }
            finally
            {
                // The variable is restored and the cache folder removed even when an assertion
                // fails.
                Environment.SetEnvironmentVariable("RS_TOOLSROOT", saved);
                Directory.Delete(cache, true);
            }
        }
    }
}
