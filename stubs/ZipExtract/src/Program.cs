// Stands in for the engine's zip extraction program (LORVIVIO.Pipeline.ZipExtract.exe), which the asset
// extraction processor runs as an XGE task. Usage: LORVIVIO.Pipeline.ZipExtract "<zip>" ["<zip>" ...] "<folder>"
// (the task's inputs, then its first output): every entry of each zip is written under the folder, keeping its
// path; files already there are overwritten. A zip that does not exist fails the task (exit 1).
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace ZipExtract
{
    internal static class Program
    {
        private static int Main(String[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("Usage: LORVIVIO.Pipeline.ZipExtract <zip> [<zip> ...] <folder>");
                return (1);
            }
            String folder = Path.GetFullPath(args[args.Length - 1]);
            String missing = args.Take(args.Length - 1).FirstOrDefault(zip => !File.Exists(zip));
            if (null != missing)
            {
                Console.Error.WriteLine("Error: zip file does not exist: {0}", missing);
                return (1);
            }

            foreach (String zip in args.Take(args.Length - 1))
            {
                int count = 0;
                using (ZipArchive archive = ZipFile.OpenRead(zip))
                {
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        String target = Path.GetFullPath(Path.Combine(folder,
                            entry.FullName.Replace('\\', '/').Replace('/', Path.DirectorySeparatorChar)));
                        if (entry.FullName.EndsWith("/") || entry.FullName.EndsWith("\\"))
                        {
                            Directory.CreateDirectory(target);
                            continue;
                        }
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        entry.ExtractToFile(target, true);
                        ++count;
                    }
                }
                Console.WriteLine("Extracted {0} file(s) from {1} into {2}.", count, zip, folder);
            }
            return (0);
        }
    }
}
