/*
 * Checks that Command starts its process in the working directory it is given, by letting a shell
 * write a file by relative path and looking for that file there.
 */
using System;
using System.IO;
using LORVIVIO.Pipeline.Core.Util;
using Xunit;

namespace LORVIVIO.Tests.PipelineCore
{
    public class CommandTests
    {
        [Fact]
        public void CommandRunsInTheWorkingDirectoryItIsGiven()
        {
            string dir = Path.Combine(Path.GetTempPath(), "094-command-" + Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            try
            {
                // ran.txt is a relative path, so it can only appear in dir if the shell ran there;
                // Run is expected to return the exit code 0.
                Assert.Equal(0, new Command("sh", "-c \"echo ran > ran.txt\"", dir).Run(null));
                Assert.True(File.Exists(Path.Combine(dir, "ran.txt")));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
