// Stands in for the Python interpreter (python.exe): reports the environment the launcher prepared
// (PYTHONHOME, PYTHONPATH and the launcher's variables) and its arguments, then runs what it was
// asked to: "-c text" prints the text, a script path prints the script's lines, and no arguments
// (or -i) reads lines from standard input until end of input or "exit()".
using System;
using System.Collections;
using System.IO;
using System.Linq;

namespace PythonHost
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            Console.WriteLine("python stand-in: " + String.Join(" ", args.Select(a => "[" + a + "]")));
            foreach (String name in new[] { "PYTHONHOME", "PYTHONPATH" })
            {
                Console.WriteLine("{0}={1}", name, Environment.GetEnvironmentVariable(name));
            }
            foreach (DictionaryEntry entry in Environment.GetEnvironmentVariables().Cast<DictionaryEntry>()
                .Where(e => ((String)e.Key).StartsWith("RS_LAUNCHER_") || ((String)e.Key).StartsWith("TA_") || (String)e.Key == "LAUNCHED_VIA_LAUNCHER" || (String)e.Key == "PERFORCE_ENABLED")
                .OrderBy(e => (String)e.Key))
            {
                Console.WriteLine("{0}={1}", entry.Key, entry.Value);
            }

            int index = 0;
            bool interactive = args.Length == 0;
            while (index < args.Length && args[index].StartsWith("-"))
            {
                String option = args[index++];
                if (option == "-i")
                {
                    interactive = true;
                }
                else if (option == "-c")
                {
                    if (index >= args.Length)
                    {
                        Console.Error.WriteLine("Argument expected for the -c option");
                        return 2;
                    }
                    Console.WriteLine(args[index]);
                    return 0;
                }
                else
                {
                    Console.Error.WriteLine("Unknown option: " + option);
                    return 2;
                }
            }

            if (index < args.Length)
            {
                String scriptPath = args[index];
                if (!File.Exists(scriptPath))
                {
                    Console.Error.WriteLine("python: can't open file '{0}': [Errno 2] No such file or directory", scriptPath);
                    return 2;
                }
                foreach (String line in File.ReadAllLines(scriptPath))
                {
                    Console.WriteLine(line);
                }
            }

            if (interactive)
            {
                String line;
                while ((line = Console.ReadLine()) != null && line.Trim() != "exit()")
                {
                    Console.WriteLine(line);
                }
            }
            return 0;
        }
    }
}
