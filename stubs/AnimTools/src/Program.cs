// Stand-in for the engine's animation command-line tools (animcombine, animedit, animquery, animconcat,
// clipconcat, clipedit, clipxmledit, coalesce, compress, the cutf* cutscene tools, and the Ruby interpreter
// that runs the cutscene build script), and the in-game animation post-process program, which packs the
// compressed dictionary folder (--sourcedir) into the dictionary zip (--outputfile). The exe is copied
// under each tool's name; it reads the tool name from its own file name, parses "-name=value" and
// "-name value" arguments, and writes the output files and folders they name so that the programs
// driving these tools run on this machine. No animation data is computed: an output takes the bytes of
// the first input file that exists, else a line naming the tool and its arguments.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;

namespace AnimTools
{
    static class Program
    {
        /// <summary>Options that name one output file.</summary>
        private static readonly string[] FILE_OUTPUTS = { "out", "outputFile", "outputCutfile" };

        /// <summary>Options that name input files (comma-separated lists allowed).</summary>
        private static readonly string[] INPUTS = { "anim", "anims", "clip", "clips", "cutFile", "cutsceneFile" };

        static int Main(string[] args)
        {
            string tool = Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location).ToLowerInvariant();
            Dictionary<string, string> opts = Parse(args);
            Console.WriteLine("{0} {1}", tool, String.Join(" ", args));
            try
            {
                byte[] content = ReadFirstInput(opts, tool, args);
                foreach (string key in FILE_OUTPUTS.Where(opts.ContainsKey))
                {
                    if (opts[key].Length == 0)
                        throw new ArgumentException("-" + key + " names no file");
                    string output = Resolve(opts[key], opts);
                    if (!Directory.Exists(output)) // a split writes into the folder it is given
                        Write(output, content);
                }
                if (opts.ContainsKey("outlist") && opts.ContainsKey("animlist"))
                {
                    string[] ins = File.ReadAllLines(opts["animlist"]);
                    string[] outs = File.ReadAllLines(opts["outlist"]);
                    for (int i = 0; i < outs.Length && i < ins.Length; ++i)
                        Write(Resolve(outs[i], ins[i]), File.Exists(ins[i]) ? File.ReadAllBytes(ins[i]) : content);
                }
                if (opts.ContainsKey("outdir") && opts.ContainsKey("cliplist"))
                {
                    Directory.CreateDirectory(opts["outdir"]);
                    string prefix = opts.ContainsKey("outprefix") ? opts["outprefix"] : String.Empty;
                    foreach (string line in File.ReadAllLines(opts["cliplist"]).Where(l => l.Trim().Length > 0))
                    {
                        string input = line.Trim();
                        Write(Path.Combine(opts["outdir"], prefix + Path.GetFileName(input)),
                            File.Exists(input) ? File.ReadAllBytes(input) : content);
                        // A clip's animation is coalesced with it.
                        string anim = Path.ChangeExtension(input, ".anim");
                        if (File.Exists(anim))
                            Write(Path.Combine(opts["outdir"], prefix + Path.GetFileName(anim)), File.ReadAllBytes(anim));
                    }
                }
                if (opts.ContainsKey("outputDir"))
                {
                    Directory.CreateDirectory(opts["outputDir"]);
                    if (opts.ContainsKey("cutlistFile"))
                        Write(Path.Combine(opts["outputDir"], "data.cutxml"), content);
                }
                if (opts.ContainsKey("intermediateDir"))
                {
                    Directory.CreateDirectory(opts["intermediateDir"]);
                    string targets = tool == "cutfanimcombine" ? "anim_combine.targets" :
                        tool == "cutfanimsection" ? "anim_section.targets" : null;
                    if (targets != null)
                        File.WriteAllText(Path.Combine(opts["intermediateDir"], targets),
                            "<Project xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\"><ItemGroup>" +
                            (tool == "cutfanimsection" ? SectionItems(opts) : String.Empty) + "</ItemGroup></Project>");
                }
                if (tool == "lorvivio.pipeline.animation.postprocess" && opts.ContainsKey("sourcedir") && opts.ContainsKey("outputfile"))
                {
                    // The post-processed dictionary: every file of the compressed folder, at the zip's root.
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(opts["outputfile"])));
                    File.Delete(opts["outputfile"]);
                    using (ZipArchive zip = ZipFile.Open(opts["outputfile"], ZipArchiveMode.Create))
                        foreach (string file in Directory.GetFiles(opts["sourcedir"]))
                            zip.CreateEntryFromFile(file, Path.GetFileName(file));
                }
                if (tool == "ruby" && opts.ContainsKey("inputDir") && opts.ContainsKey("saveStreamOnly"))
                {
                    // The cutscene build script: the stream cut file of the shot folder it is given.
                    string cut = Path.Combine(opts["inputDir"], "data.cutxml");
                    Write(Path.Combine(opts["inputDir"], "data_stream.cutxml"), File.Exists(cut) ? File.ReadAllBytes(cut) : content);
                }
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Error: {0}: {1}", tool, ex.Message);
                return 1;
            }
        }

        /// <summary>Reads "-name=value" and "-name value" pairs; a bare "-name" is a flag.</summary>
        private static Dictionary<string, string> Parse(string[] args)
        {
            Dictionary<string, string> opts = new Dictionary<string, string>();
            for (int i = 0; i < args.Length; ++i)
            {
                if (!args[i].StartsWith("-"))
                    continue;
                string name = args[i].TrimStart('-');
                int eq = name.IndexOf('=');
                if (eq >= 0)
                    opts[name.Substring(0, eq)] = name.Substring(eq + 1).Trim('"');
                else if (i + 1 < args.Length && !args[i + 1].StartsWith("-"))
                    opts[name] = args[++i].Trim('"');
                else
                    opts[name] = String.Empty;
            }
            return opts;
        }

        /// <summary>
        /// An output "path;index" (a slice) becomes "path_index", and an output named without extension takes
        /// the input's extension.
        /// </summary>
        private static string Resolve(string output, Dictionary<string, string> opts)
        {
            string input = INPUTS.Where(opts.ContainsKey).Select(k => opts[k].Split(',')[0]).FirstOrDefault() ?? String.Empty;
            output = Resolve(output, input);
            return (Path.GetExtension(output) == String.Empty) ? output + Path.GetExtension(input) : output;
        }

        private static string Resolve(string output, string input)
        {
            int semi = output.IndexOf(';');
            if (semi < 0)
                return output;
            return output.Substring(0, semi) + "_" + output.Substring(semi + 1) + Path.GetExtension(input);
        }

        private static byte[] ReadFirstInput(Dictionary<string, string> opts, string tool, string[] args)
        {
            foreach (string key in INPUTS.Where(opts.ContainsKey))
            {
                string first = opts[key].Split(',').Select(f => f.Trim()).FirstOrDefault(File.Exists);
                if (first != null)
                    return File.ReadAllBytes(first);
            }
            if (opts.ContainsKey("cutlistFile"))
            {
                string first = File.ReadAllLines(opts["cutlistFile"]).Select(l => l.Trim().Replace('\\', '/'))
                    .FirstOrDefault(File.Exists);
                return first != null ? File.ReadAllBytes(first) :
                    System.Text.Encoding.UTF8.GetBytes("<rage__cutfCutsceneFile2><fTotalDuration value=\"0\"/></rage__cutfCutsceneFile2>");
            }
            return System.Text.Encoding.UTF8.GetBytes(tool + " " + String.Join(" ", args) + Environment.NewLine);
        }

        /// <summary>One section covering the whole scene (0 to 1) for each anim and clip of -inputDir.</summary>
        private static string SectionItems(Dictionary<string, string> opts)
        {
            string dir = opts.ContainsKey("inputDir") ? opts["inputDir"] : String.Empty;
            if (!Directory.Exists(dir))
                return String.Empty;
            string items = String.Empty;
            foreach (string anim in Directory.GetFiles(dir, "*.anim"))
                items += String.Format("<CropAnimItem Include=\"$(inputDir)/{0}\"><outputFile>$(outputDir)/{0}</outputFile>" +
                    "<start>0</start><end>1</end></CropAnimItem>", Path.GetFileName(anim));
            foreach (string clip in Directory.GetFiles(dir, "*.clip"))
                items += String.Format("<CropClipItem Include=\"$(inputDir)/{0}\"><outputFile>$(outputDir)/{0}</outputFile>" +
                    "<start>0</start><end>1</end><animFile>{1}</animFile></CropClipItem>", Path.GetFileName(clip),
                    Path.GetFileNameWithoutExtension(clip) + ".anim");
            return items;
        }

        private static void Write(string path, byte[] content)
        {
            string dir = Path.GetDirectoryName(Path.GetFullPath(path));
            Directory.CreateDirectory(dir);
            File.WriteAllBytes(path, content);
        }
    }
}
