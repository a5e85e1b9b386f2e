// Stands in for the Perforce command-line client (p4.exe): runs one command through the P4API stand-in
// (P4PORT, P4USER, P4CLIENT and P4CONFIG as the real client reads them) and prints its output as p4
// does, with the global options -s (tagged lines and exit status) and -z tag, and the network estimate
// of "sync -N".
using System;
using System.Collections.Generic;
using System.Linq;
using P4API;

namespace P4CommandLine
{
    public static class Program
    {
        public static int Main(String[] args)
        {
            bool script = false;
            int n = 0;
            for (; n < args.Length && args[n].StartsWith("-"); n++)
            {
                if ("-s" == args[n])
                    script = true;
                else if ("-z" == args[n])
                    n++; // "-z tag": output is tagged either way.
            }
            if (n >= args.Length)
            {
                Console.Error.WriteLine("Usage: p4 [-s] [-z tag] command [args ...]");
                return 1;
            }
            String command = args[n];
            List<String> commandArgs = args.Skip(n + 1).ToList();

            try
            {
                using (P4Connection p4 = new P4Connection { ExceptionLevel = P4ExceptionLevels.NoExceptionOnErrors })
                {
                    p4.Connect();
                    if ("sync" == command && commandArgs.Remove("-N"))
                        return Estimate(p4, commandArgs);
                    return Print(p4.Run(command, commandArgs.ToArray()), script);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(script ? "error: " + ex.Message : ex.Message);
                if (script)
                    Console.WriteLine("exit: 1");
                return 1;
            }
        }

        /// <summary>
        /// "sync -N": previews the sync and prints the files and bytes it would move.
        /// </summary>
        private static int Estimate(P4Connection p4, List<String> args)
        {
            args.Insert(0, "-n");
            P4RecordSet preview = p4.Run("sync", args.ToArray());
            long[] files = new long[3];
            long[] bytes = new long[2];
            foreach (P4Record record in preview.Records)
            {
                String action, fileSize;
                record.Fields.TryGetValue("action", out action);
                int kind = Array.IndexOf(new[] { "added", "updated", "deleted" }, action);
                if (kind < 0)
                    continue;
                files[kind]++;
                long size;
                if (kind < 2 && record.Fields.TryGetValue("fileSize", out fileSize) && long.TryParse(fileSize, out size))
                    bytes[kind] += size;
            }
            Console.WriteLine("Server network estimates: files added/updated/deleted={0}/{1}/{2}, bytes added/updated={3}/{4}",
                files[0], files[1], files[2], bytes[0], bytes[1]);
            return 0;
        }

        /// <summary>
        /// Tagged fields of each record ("info1: name value" with -s), then warnings and errors.
        /// </summary>
        private static int Print(P4RecordSet result, bool script)
        {
            foreach (P4Record record in result.Records)
            {
                foreach (KeyValuePair<String, String> field in record.Fields)
                    Console.WriteLine("{0}{1} {2}", script ? "info1: " : "... ", field.Key, field.Value);
                if (!script)
                    Console.WriteLine();
            }
            foreach (String message in result.Warnings.Concat(result.Errors))
                Console.WriteLine(script ? "error: " + message : message);
            int exitCode = result.HasErrors() ? 1 : 0;
            if (script)
                Console.WriteLine("exit: {0}", exitCode);
            return exitCode;
        }
    }
}
