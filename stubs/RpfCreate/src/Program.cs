// Stands in for the engine's pack file builder (LORVIVIO.Pipeline.RpfCreate.exe). The engine's archive
// format is not rebuilt: the pack file is written as a zip archive (the form the rage pack file stand-in
// reads). Usage: -output <rpf> -filelist <file> [-manifest <file>] [-metadata <dir>] [-taskname <name>]
// [-branch <b>] [-platform <p>] [-logfile <file>]. Each file list line is "source<TAB>entry path"; the
// manifest is packed under its file name and the metadata folder's files under "metadata/"; a source
// "folder\*.ext" packs the folder's matching files under the destination folder ("*" for the root).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace RpfCreate
{
    internal static class Program
    {
        private static int Main(String[] args)
        {
            Dictionary<String, String> options = new Dictionary<String, String>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i + 1 < args.Length; i += 2)
                options[args[i].TrimStart('-')] = args[i + 1];
            String output, filelist, value;
            if (!options.TryGetValue("output", out output) || !options.TryGetValue("filelist", out filelist))
            {
                Console.Error.WriteLine("Usage: LORVIVIO.Pipeline.RpfCreate -output <rpf> -filelist <file> [-manifest <file>] [-metadata <dir>] [-logfile <file>]");
                return (1);
            }
            if (options.TryGetValue("taskname", out value))
                Console.WriteLine("TASK: {0}", value);

            List<String> log = new List<String>();
            bool ok = true;
            Dictionary<String, String> entries = new Dictionary<String, String>(StringComparer.OrdinalIgnoreCase);
            foreach (String line in File.ReadAllLines(Existing(filelist)).Where(l => l.Trim().Length > 0))
            {
                String[] parts = line.Split('\t');
                int folder = parts[0].LastIndexOfAny(new[] { '\\', '/' });
                if (parts[0].IndexOf('*') > folder && Directory.Exists(parts[0].Substring(0, folder)))
                {
                    // A folder packed by wildcard ("dir\*.*"): its matching files, under the destination folder ("*": the root).
                    foreach (String file in Directory.GetFiles(parts[0].Substring(0, folder), parts[0].Substring(folder + 1)))
                        entries[((parts.Length > 1 ? parts[1].TrimEnd('*') : String.Empty) + Path.GetFileName(file)).Replace('\\', '/').TrimStart('/')] = file;
                    continue;
                }
                entries[(parts.Length > 1 ? parts[1] : Path.GetFileName(parts[0])).Replace('\\', '/').TrimStart('/')] = parts[0];
            }
            if (options.TryGetValue("manifest", out value) && File.Exists(value))
                entries[Path.GetFileName(value)] = value;
            if (options.TryGetValue("metadata", out value) && Directory.Exists(value))
            {
                foreach (String file in Directory.GetFiles(value, "*", SearchOption.AllDirectories))
                    entries["metadata/" + file.Substring(value.Length).Replace('\\', '/').TrimStart('/')] = file;
            }

            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(output)));
            if (File.Exists(output))
                File.Delete(output);
            using (ZipArchive archive = ZipFile.Open(output, ZipArchiveMode.Create))
            {
                foreach (KeyValuePair<String, String> entry in entries.OrderBy(e => e.Key, StringComparer.OrdinalIgnoreCase))
                {
                    if (!File.Exists(entry.Value))
                    {
                        Write(log, String.Format("Error: file to pack does not exist: {0}", entry.Value));
                        ok = false;
                        continue;
                    }
                    archive.CreateEntryFromFile(entry.Value, entry.Key);
                }
            }
            Write(log, String.Format("Packed {0} file(s) into {1}.", entries.Count, output));
            if (options.TryGetValue("logfile", out value))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(value)));
                File.WriteAllLines(value, log);
            }
            return (ok ? 0 : 1);
        }

        /// <summary>
        /// The file list path as given, else with its backslashes read as folder separators.
        /// </summary>
        private static String Existing(String path)
        {
            return (File.Exists(path) ? path : path.Replace('\\', '/'));
        }

        private static void Write(List<String> log, String line)
        {
            Console.WriteLine(line);
            log.Add(line);
        }
    }
}
