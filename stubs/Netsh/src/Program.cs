// Stands in for the Windows network shell (netsh.exe), for the firewall rules it keeps:
// "advfirewall firewall add rule name=N ..." stores the rule (one line of its settings) and
// "advfirewall firewall delete rule name=N" removes every rule of that name, exiting 1 with
// "No rules match the specified criteria." when there is none, as netsh does. The rules are kept in
// the file named by NETSH_FIREWALL_RULES, by default advfirewall-rules.txt in the temp folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace NetshHost
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            String line = String.Join(" ", args);
            Match match = Regex.Match(line, @"^advfirewall\s+firewall\s+(add|delete)\s+rule\s+(.*)$", RegexOptions.IgnoreCase);
            if (!match.Success)
            {
                Console.Error.WriteLine("The following command was not found: {0}.", line);
                return 1;
            }

            Dictionary<String, String> settings = Regex.Matches(match.Groups[2].Value, "(\\w+)=(\"[^\"]*\"|\\S+)")
                .Cast<Match>()
                .ToDictionary(m => m.Groups[1].Value.ToLowerInvariant(), m => m.Groups[2].Value.Trim('"'));
            String name;
            if (!settings.TryGetValue("name", out name))
            {
                Console.Error.WriteLine("A value for 'name' was not specified.");
                return 1;
            }

            String store = Environment.GetEnvironmentVariable("NETSH_FIREWALL_RULES") ?? Path.Combine(Path.GetTempPath(), "advfirewall-rules.txt");
            List<String> rules = File.Exists(store) ? File.ReadAllLines(store).ToList() : new List<String>();
            String prefix = "name=" + name + "\t";
            if (String.Equals(match.Groups[1].Value, "add", StringComparison.OrdinalIgnoreCase))
            {
                rules.Add(prefix + String.Join("\t", settings.Where(s => s.Key != "name").Select(s => s.Key + "=" + s.Value)));
                File.WriteAllLines(store, rules);
                Console.WriteLine("Ok.");
                return 0;
            }

            int removed = rules.RemoveAll(rule => rule.StartsWith(prefix, StringComparison.OrdinalIgnoreCase));
            if (removed == 0)
            {
                Console.WriteLine("No rules match the specified criteria.");
                return 1;
            }
            File.WriteAllLines(store, rules);
            Console.WriteLine("Deleted {0} rule(s).", removed);
            Console.WriteLine("Ok.");
            return 0;
        }
    }
}
