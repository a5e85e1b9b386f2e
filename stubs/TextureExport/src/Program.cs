// Stands in for the texture export program (TextureExport.exe). Image processing is not rebuilt: the export
// texture is written as the first source texture's data, followed by each further source's data (a merged
// diffuse and alpha export names both sources, joined by '+' or '>').
// Usage: TextureExport [-force] -input "<source>[+<source>...]" -output "<export texture>"
// An export newer than all its sources is left as it is unless -force is given.
using System;
using System.IO;
using System.Linq;

namespace TextureExport
{
    internal static class Program
    {
        private static int Main(String[] args)
        {
            int input = Array.FindIndex(args, a => a.Equals("-input", StringComparison.OrdinalIgnoreCase));
            int output = Array.FindIndex(args, a => a.Equals("-output", StringComparison.OrdinalIgnoreCase));
            if (input < 0 || output < 0 || input + 1 >= args.Length || output + 1 >= args.Length)
            {
                Console.Error.WriteLine("Usage: TextureExport [-force] -input \"<source>[+<source>...]\" -output \"<export texture>\"");
                return (1);
            }
            bool force = args.Any(a => a.Equals("-force", StringComparison.OrdinalIgnoreCase));
            String[] sources = args[input + 1].Trim('"').Split(new char[] { '+', '>' }, StringSplitOptions.RemoveEmptyEntries);
            String target = args[output + 1].Trim('"');

            String missing = sources.FirstOrDefault(s => !File.Exists(s));
            if (null != missing)
            {
                Console.Error.WriteLine("Error: source texture does not exist: {0}", missing);
                return (1);
            }
            if (!force && File.Exists(target) && sources.All(s => File.GetLastWriteTimeUtc(s) <= File.GetLastWriteTimeUtc(target)))
            {
                Console.WriteLine("Export texture is up to date: {0}", target);
                return (0);
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(target)));
            using (FileStream stream = File.Create(target))
            {
                foreach (String source in sources)
                {
                    byte[] data = File.ReadAllBytes(source);
                    stream.Write(data, 0, data.Length);
                }
            }
            Console.WriteLine("Exported {0} from {1} source(s).", target, sources.Length);
            return (0);
        }
    }
}
