// Stands in for Windows PowerShell (powershell.exe): answers "-Command <expression>" for the one
// expression the tools ask, $PSVersionTable.PSVersion, with the version given by the environment
// variable PS_STANDIN_VERSION (default 5.1); any other command is refused with exit code 1.
using System;
using System.Linq;

namespace PowerShellHost
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            int commandIndex = Array.FindIndex(args, a => String.Equals(a, "-Command", StringComparison.OrdinalIgnoreCase));
            String command = commandIndex >= 0 ? String.Join(" ", args.Skip(commandIndex + 1)).Trim().Trim('"') : String.Empty;
            if (command.StartsWith("$PSVersionTable.PSVersion", StringComparison.OrdinalIgnoreCase))
            {
                Console.WriteLine(Environment.GetEnvironmentVariable("PS_STANDIN_VERSION") ?? "5.1");
                return 0;
            }
            Console.Error.WriteLine("The term '{0}' is not recognized by this host.", command);
            return 1;
        }
    }
}
