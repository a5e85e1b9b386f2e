/*
 * Searches a directory for files whose names match a '*' and '?' pattern, optionally including
 * subdirectories. A throwaway directory is built under the temp folder with names that test the
 * edge cases, and it is deleted afterwards.
 */
using System;
using System.IO;
using LORVIVIO.Base.IO;
using Xunit;

namespace LORVIVIO.Tests.Base.IO
{
    /// <summary>
    /// Finding files by wildcard.
    /// </summary>
    public class FindUtilTests
    {
        [Fact]
        public void WildcardMatchesWholeNamesOnly()
        {
            String root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(root, "sub"));
            try
            {
                // The names cover a full match, a match followed by an extra extension, a match
                // differing only in case, a name that fits '?', and a match inside a subdirectory.
                foreach (String name in new[] { "a.txt", "b.txt.bak", "c.TXT", "d1.txt", Path.Combine("sub", "e.txt") })
                    File.WriteAllText(Path.Combine(root, name), "x");

                // "*.txt" must cover the whole name, so b.txt.bak is left out. The test also
                // expects c.TXT to be left out.
                Assert.Equal(new[] { Path.Combine(root, "a.txt"), Path.Combine(root, "d1.txt") },
                    Sort(FindUtil.Find(Path.Combine(root, "*.txt"), false)));
                // '?' matches exactly one character and the name must contain "d", so only d1.txt
                // fits.
                Assert.Equal(new[] { Path.Combine(root, "d1.txt") }, FindUtil.Find(Path.Combine(root, "*d?.txt"), false));
                // Passing true descends into sub and adds e.txt.
                Assert.Equal(new[] { Path.Combine(root, "a.txt"), Path.Combine(root, "d1.txt"), Path.Combine(root, "sub", "e.txt") },
                    Sort(FindUtil.Find(Path.Combine(root, "*.txt"), true)));
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }

        /// <summary>
        /// Results are sorted ordinally before comparing, so the asserts do not depend on the order
        /// the files are listed in.
        /// </summary>
        private static String[] Sort(String[] files)
        {
            Array.Sort(files, StringComparer.Ordinal);
            return files;
        }
    }
}
