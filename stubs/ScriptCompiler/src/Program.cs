// Stand-in for the game's script compiler (not in the repository), which the script builder's XGE file runs on each
// script: "ScriptCompiler.exe <script>...". It reads each script and reports its lines and procedures; a script that
// cannot be read is an error. No code is generated. Exit code 0 when every script was read, 1 otherwise.
using System;
using System.IO;
using System.Linq;

namespace ScriptCompiler
{
    public static class Program
    {
        public static int Main(String[] args)
        {
            if (0 == args.Length)
            {
                Console.WriteLine("Usage: ScriptCompiler <script>...");
                return (1);
            }
            int failed = 0;
            foreach (String arg in args)
            {
                String script = arg.Replace('\\', Path.DirectorySeparatorChar);
                if (!File.Exists(script))
                {
                    Console.WriteLine("{0}: error: script not found", script);
                    ++failed;
                    continue;
                }
                String[] lines = File.ReadAllLines(script);
                int procedures = lines.Count(l => l.TrimStart().StartsWith("PROC ", StringComparison.OrdinalIgnoreCase));
                Console.WriteLine("{0}: {1} lines, {2} procedures compiled", script, lines.Length, procedures);
            }
            return ((0 == failed) ? 0 : 1);
        }
    }
}
