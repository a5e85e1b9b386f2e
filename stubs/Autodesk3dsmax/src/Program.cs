// Stands in for Autodesk 3ds Max (3dsmax.exe) run in batch as "3dsmax.exe -silent -mip -U MAXScript <script>":
// runs the MAXScript commands a map export sends, one a line: loadMaxFile @"<file>" opens the scene (the file
// must exist), exportFile @"<file>" writes the open scene's export to that file, quitMax ends. Anything else
// is reported as an unknown command. The exit code is 0 when every command worked, 1 otherwise.
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Autodesk3dsmaxHost
{
    internal static class Program
    {
        private static readonly Regex COMMAND = new Regex("^\\s*(\\w+)\\s*(?:@\"([^\"]*)\")?", RegexOptions.Compiled);

        private static int Main(String[] args)
        {
            int index = Array.FindIndex(args, a => String.Equals(a, "-U", StringComparison.OrdinalIgnoreCase));
            if (index < 0 || index + 2 >= args.Length || !String.Equals(args[index + 1], "MAXScript", StringComparison.OrdinalIgnoreCase))
            {
                Console.Error.WriteLine("Usage: 3dsmax -silent -U MAXScript <script.ms>");
                return (1);
            }
            String script = args[index + 2];
            if (!File.Exists(script))
            {
                Console.Error.WriteLine("MAXScript file not found: {0}", script);
                return (1);
            }

            String scene = null;
            foreach (String line in File.ReadAllLines(script))
            {
                if (String.IsNullOrWhiteSpace(line))
                    continue;
                Match match = COMMAND.Match(line);
                String command = match.Groups[1].Value;
                String file = match.Groups[2].Value;
                switch (command)
                {
                    case "loadMaxFile":
                        if (!File.Exists(file))
                        {
                            Console.Error.WriteLine("loadMaxFile: {0} not found", file);
                            return (1);
                        }
                        scene = file;
                        Console.WriteLine("Loaded {0}", file);
                        break;
                    case "exportFile":
                        if (null == scene)
                        {
                            Console.Error.WriteLine("exportFile: no scene loaded");
                            return (1);
                        }
                        String directory = Path.GetDirectoryName(Path.GetFullPath(file));
                        Directory.CreateDirectory(directory);
                        new XDocument(new XElement("scene", new XAttribute("filename", scene),
                            new XAttribute("timestamp", DateTime.Now.ToString("o")))).Save(file);
                        Console.WriteLine("Exported {0}", file);
                        break;
                    case "quitMax":
                        return (0);
                    default:
                        Console.Error.WriteLine("Unknown MAXScript command: {0}", line.Trim());
                        return (1);
                }
            }
            return (0);
        }
    }
}
