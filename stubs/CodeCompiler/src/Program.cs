// Stand-in for the code compiler host program (Visual Studio's devenv.exe), which is not rebuilt: called as
// "devenv.exe <solution> /build|/rebuild <configuration|platform>" by the code builder's job processor, it reads the
// solution, checks that each of its projects' files is there and reports each project as built (one that is
// missing as an error); no code is compiled. Exit code 0 when every project was found, 1 otherwise.
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace CodeCompiler
{
    public static class Program
    {
        private static readonly Regex ProjectLine = new Regex("^Project\\(\"[^\"]*\"\\)\\s*=\\s*\"([^\"]*)\",\\s*\"([^\"]*)\"");

        public static int Main(String[] args)
        {
            if (args.Length < 3)
            {
                Console.WriteLine("Usage: devenv <solution> /build|/rebuild <configuration|platform>");
                return (1);
            }
            String solution = args[0].Replace('\\', Path.DirectorySeparatorChar);
            String action = args[1].TrimStart('/');
            String configuration = args[2];
            if (!File.Exists(solution))
            {
                Console.WriteLine("{0}: error: solution not found", solution);
                return (1);
            }
            Console.WriteLine("{0} of {1} ({2})", action, solution, configuration);
            int built = 0;
            int failed = 0;
            foreach (Match project in File.ReadAllLines(solution).Select(l => ProjectLine.Match(l)).Where(m => m.Success))
            {
                String name = project.Groups[1].Value;
                String file = Path.Combine(Path.GetDirectoryName(solution), project.Groups[2].Value.Replace('\\', Path.DirectorySeparatorChar));
                Console.WriteLine("{0}>------ {1} started: Project: {2}, Configuration: {3} ------", built + failed + 1, action, name, configuration);
                if (File.Exists(file))
                {
                    Console.WriteLine("{0}>{1} -> {2}", built + failed + 1, name, file);
                    ++built;
                }
                else
                {
                    Console.WriteLine("{0}>{1}: error: project file not found", built + failed + 1, file);
                    ++failed;
                }
            }
            Console.WriteLine("========== {0}: {1} succeeded, {2} failed ==========", action, built, failed);
            return ((0 == failed) ? 0 : 1);
        }
    }
}
