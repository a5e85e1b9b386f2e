// Stands in for the engine's resource converter (ragebuilder.exe). The engine's resource formats are not
// rebuilt: a packet script's convert2("src", "dst", "platform", ...) writes dst as a copy of the export
// data src, and convert2directory("srcdir", "wildcard", "dstdir", "platform", ..., "prefix") copies each
// matching file into dstdir (with the resource prefix before its name). print("...") lines are echoed.
// Usage: ragebuilder <packet.rbs> [options] [-logfile <file>]; the log gets the lines the pipeline reads
// ("Error: ..." for a failed conversion). Exit code 0, or 1 when a conversion failed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Ragebuilder
{
    internal static class Program
    {
        private static readonly Regex REGEX_CALL = new Regex(@"^\s*(?<name>\w+)\s*\((?<args>.*)\)\s*$");
        private static readonly Regex REGEX_STRING = new Regex("\"(?<value>[^\"]*)\"");

        private static int Main(String[] args)
        {
            if (0 == args.Length)
            {
                Console.Error.WriteLine("Usage: ragebuilder <packet.rbs> [options] [-logfile <file>]");
                return (1);
            }
            int logIndex = Array.FindIndex(args, a => a.Equals("-logfile", StringComparison.OrdinalIgnoreCase));
            String logFile = (logIndex >= 0 && logIndex + 1 < args.Length) ? args[logIndex + 1] : null;
            List<String> log = new List<String>();
            bool ok = true;
            foreach (String line in File.ReadAllLines(args[0]))
            {
                Match call = REGEX_CALL.Match(line);
                if (!call.Success)
                    continue;
                List<String> values = REGEX_STRING.Matches(call.Groups["args"].Value).Cast<Match>()
                    .Select(m => m.Groups["value"].Value).ToList();
                switch (call.Groups["name"].Value)
                {
                    case "print":
                        if (values.Count > 0)
                            Write(log, values[0]);
                        break;
                    case "convert2":
                        ok &= Convert(log, values[0], values[1], values[2]);
                        break;
                    case "convert2directory":
                        String prefix = values.Count > 5 ? values[values.Count - 1] : String.Empty;
                        String[] files = Directory.Exists(values[0]) ? Directory.GetFiles(values[0], values[1]) : new String[0];
                        foreach (String file in files)
                            ok &= Convert(log, file, Path.Combine(values[2], prefix + Path.GetFileName(file)), values[3]);
                        break;
                }
            }
            if (null != logFile)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(logFile)));
                File.WriteAllLines(logFile, log);
            }
            return (ok ? 0 : 1);
        }

        /// <summary>
        /// Writes one resource; false (and an error line) when the source is missing.
        /// </summary>
        private static bool Convert(List<String> log, String source, String destination, String platform)
        {
            Write(log, String.Format("Converting {0} to {1} for {2}.", source, destination, platform));
            if (!File.Exists(source))
            {
                Write(log, String.Format("Error: source does not exist: {0}", source));
                return (false);
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(destination)));
            File.Copy(source, destination, true);
            return (true);
        }

        private static void Write(List<String> log, String line)
        {
            Console.WriteLine(line);
            log.Add(line);
        }
    }
}
