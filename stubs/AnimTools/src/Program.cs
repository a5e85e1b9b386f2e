// Stand-in for the engine's animation command-line tools (animcombine, animedit, animquery, animconcat,
// clipconcat, clipedit, clipxmledit, coalesce, compress, the cutf* cutscene tools, and the Ruby interpreter
// that runs the cutscene build script), the in-game animation post-process program, which packs the
// compressed dictionary folder (--sourcedir) into the dictionary zip (--outputfile), and the cutscene
// pipeline programs that are not part of this repository (InjectDof, InjectPrefix, MergeSubtitle,
// MergeLights, FinaliseCutfile, Cutscene.Postprocess), which copy their --inputdir folder into their
// --outputdir folder (InjectPrefix with the merged cut file's folder, --cutdir; MergeLights with the light file
// data.lightxml of the scene's folder --lightdir; MergeSubtitle of the scene --scenefile; Postprocess with the
// finalised cut file of --cutdir named after --scenefile); FinaliseCutfile writes the scene's (--scenefile) finalised
// cut file <scene>.cutxml from the data.cutxml of --cutdir once the sectioned --inputdir exists. The exe is
// copied under each tool's name; it reads the tool name from its own file
// name, parses "-name=value" and "-name value" arguments, and writes the output files and folders they
// name from its inputs: animation concatenations join their inputs (a joined clip is the first one), cut file
// concatenations and merges join the cut files listed or given (objects and events appended, durations added;
// a scene's shots joined with -internal give its stream cut file data_stream.cutxml too), clipxmledit writes a .clip beside
// each .clipxml, a light split writes the light file of the scene's cut file and of each shot, and the light
// animations, cutfanimcombine lists the body and face animations of its folder, cutfrebuild completes a shot's
// cut file from the master file; any other output takes the bytes of its first input (none given: nothing is written). No
// animation data is computed. A missing input or option ends with a message and exit code 1.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;

namespace AnimTools
{
    static class Program
    {
        /// <summary>Options that name one output file.</summary>
        private static readonly string[] FILE_OUTPUTS = { "out", "outputFile", "outputCutfile" };

        /// <summary>Options that name input files (comma-separated lists allowed).</summary>
        private static readonly string[] INPUTS = { "anim", "anims", "clip", "clips", "cutFile", "cutsceneFile", "masterFile", "cutGame" };

        /// <summary>The cutscene pipeline programs that copy their input folder to their output folder.</summary>
        private static readonly string[] FOLDER_STEPS = { "injectdof", "injectprefix", "mergesubtitle", "mergelights", "postprocess" };

        private const string CUTSCENE_PROGRAM = "lorvivio.pipeline.animation.cutscene.";

        static int Main(string[] args)
        {
            string tool = Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location).ToLowerInvariant();
            Dictionary<string, string> opts = Parse(args);
            Console.WriteLine("{0} {1}", tool, String.Join(" ", args));
            try
            {
                string step = tool.StartsWith(CUTSCENE_PROGRAM) ? tool.Substring(CUTSCENE_PROGRAM.Length) : null;
                if (step == "finalisecutfile")
                {
                    if (!Directory.Exists(Required(opts, "inputdir")))
                        throw new DirectoryNotFoundException("folder '" + opts["inputdir"] + "' does not exist");
                    Write(Path.Combine(Required(opts, "outputdir"), Scene(opts) + ".cutxml"), File.ReadAllBytes(Path.Combine(Required(opts, "cutdir"), "data.cutxml")));
                    return 0;
                }
                if (FOLDER_STEPS.Contains(step))
                {
                    CopyFolder(Required(opts, "inputdir"), Required(opts, "outputdir"));
                    if (step == "injectprefix")
                        CopyFolder(Required(opts, "cutdir"), opts["outputdir"]);
                    if (step == "mergesubtitle")
                        Scene(opts);
                    if (step == "mergelights" && !Directory.Exists(Required(opts, "lightdir")))
                        throw new DirectoryNotFoundException("folder '" + opts["lightdir"] + "' does not exist");
                    if (step == "mergelights" && File.Exists(Path.Combine(opts["lightdir"], "data.lightxml")))
                        File.Copy(Path.Combine(opts["lightdir"], "data.lightxml"), Path.Combine(opts["outputdir"], "data.lightxml"), true);
                    if (step == "postprocess")
                        Write(Path.Combine(opts["outputdir"], Scene(opts) + ".cutxml"), File.ReadAllBytes(Path.Combine(Required(opts, "cutdir"), Scene(opts) + ".cutxml")));
                    return 0;
                }
                if (tool == "lorvivio.pipeline.animation.postprocess")
                {
                    // The post-processed dictionary: every file of the compressed folder, at the zip's root.
                    string source = Required(opts, "sourcedir"), output = Required(opts, "outputfile");
                    if (!Directory.Exists(source))
                        throw new ArgumentException("folder '" + source + "' does not exist");
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(output)));
                    File.Delete(output);
                    using (ZipArchive zip = ZipFile.Open(output, ZipArchiveMode.Create))
                        foreach (string file in Directory.GetFiles(source))
                            zip.CreateEntryFromFile(file, Path.GetFileName(file));
                    return 0;
                }

                List<string> inputs = Inputs(opts);
                if (tool == "cutfconcat" || tool == "cutfmerge")
                {
                    // The cut files of the list joined, in the list's order.
                    string output = opts.ContainsKey("outputCutfile") ? opts["outputCutfile"] : opts.ContainsKey("outputFile") ?
                        opts["outputFile"] : Path.Combine(Required(opts, "outputDir"), "data.cutxml");
                    XDocument joined = Join(inputs.Select(XDocument.Load));
                    joined.Save(Created(output));
                    if (opts.ContainsKey("internal")) // a scene's own shots joined: its stream cut file too
                        joined.Save(Path.Combine(Required(opts, "outputDir"), "data_stream.cutxml"));
                    return 0;
                }
                if (tool == "cutfmergeexternal")
                {
                    // The cut file joined with the game's cut file, when given.
                    List<XDocument> cutFiles = new List<XDocument> { XDocument.Load(Required(opts, "cutFile")) };
                    if (opts.ContainsKey("cutGame"))
                        cutFiles.Add(XDocument.Load(opts["cutGame"]));
                    Join(cutFiles).Save(Created(Required(opts, "outputCutfile")));
                    return 0;
                }
                if (tool == "cutflightmerge" && opts.ContainsKey("split"))
                {
                    Split(opts, Required(opts, "out"));
                    return 0;
                }
                if (tool == "cutfrebuild")
                {
                    // The shot's cut file, with the lists (objects, ...) that only the scene's master cut file has.
                    XDocument shot = XDocument.Load(Required(opts, "cutFile"));
                    foreach (XElement element in XDocument.Load(Required(opts, "masterFile")).Root.Elements())
                        if (shot.Root.Element(element.Name) == null)
                            shot.Root.Add(new XElement(element));
                    shot.Save(Created(Path.Combine(Required(opts, "outputDir"), "data.cutxml")));
                    return 0;
                }
                if (tool == "clipxmledit" && opts.ContainsKey("toclip"))
                {
                    // Each XML clip converted to the clip beside it.
                    foreach (string clipXml in inputs)
                        File.WriteAllBytes(Path.ChangeExtension(clipXml, ".clip"), File.ReadAllBytes(clipXml));
                    return 0;
                }
                if (tool == "ruby" && opts.ContainsKey("inputDir") && opts.ContainsKey("saveStreamOnly"))
                {
                    // The cutscene build script: the stream cut file of the shot folder it is given.
                    string cut = Path.Combine(opts["inputDir"], "data.cutxml");
                    if (!File.Exists(cut))
                        throw new FileNotFoundException("input '" + cut + "' does not exist");
                    File.Copy(cut, Path.Combine(opts["inputDir"], "data_stream.cutxml"), true);
                    return 0;
                }

                // Animation concatenations and merges join their inputs; other tools (clipconcat too: a clip describes its
                // animation, and the joined clip keeps the first one's description) copy the first one.
                bool join = tool == "animconcat" || (tool == "animcombine" && opts.ContainsKey("merge"));
                byte[] content = inputs.Count == 0 ? null : join ? inputs.SelectMany(File.ReadAllBytes).ToArray() : File.ReadAllBytes(inputs[0]);
                foreach (string key in FILE_OUTPUTS.Where(k => opts.ContainsKey(k) && content != null)) // no input, nothing to write
                {
                    if (opts[key].Length == 0)
                        throw new ArgumentException("-" + key + " names no file");
                    string output = Resolve(opts[key], opts);
                    if (!Directory.Exists(output)) // a split writes into the folder it is given
                        Write(output, content);
                }
                if (opts.ContainsKey("outlist") && opts.ContainsKey("animlist"))
                {
                    string[] ins = Lines(opts["animlist"]);
                    string[] outs = Lines(opts["outlist"]);
                    for (int i = 0; i < outs.Length && i < ins.Length; ++i)
                        Write(Resolve(outs[i], ins[i]), File.ReadAllBytes(ins[i]));
                }
                if (opts.ContainsKey("outdir") && opts.ContainsKey("cliplist"))
                {
                    Directory.CreateDirectory(opts["outdir"]);
                    string prefix = opts.ContainsKey("outprefix") ? opts["outprefix"] : String.Empty;
                    foreach (string line in File.ReadAllLines(opts["cliplist"]).Where(l => l.Trim().Length > 0))
                    {
                        string input = line.Trim();
                        if (File.Exists(input))
                            Write(Path.Combine(opts["outdir"], prefix + Path.GetFileName(input)), File.ReadAllBytes(input));
                        // A clip's animation is coalesced with it.
                        string anim = Path.ChangeExtension(input, ".anim");
                        if (File.Exists(anim))
                            Write(Path.Combine(opts["outdir"], prefix + Path.GetFileName(anim)), File.ReadAllBytes(anim));
                    }
                }
                if (opts.ContainsKey("intermediateDir"))
                {
                    Directory.CreateDirectory(opts["intermediateDir"]);
                    string items = tool == "cutfanimcombine" ? CombineItems(opts) : tool == "cutfanimsection" ? SectionItems(opts) : null;
                    if (items != null)
                        File.WriteAllText(Path.Combine(opts["intermediateDir"], tool == "cutfanimcombine" ? "anim_combine.targets" : "anim_section.targets"),
                            "<Project xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\"><ItemGroup>" + items + "</ItemGroup></Project>");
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

        private static string Required(Dictionary<string, string> opts, string name)
        {
            string value;
            if (!opts.TryGetValue(name, out value) || value.Length == 0)
                throw new ArgumentException("missing option -" + name);
            return value;
        }

        /// <summary>The name of the scene file -scenefile, which must exist.</summary>
        private static string Scene(Dictionary<string, string> opts)
        {
            if (!File.Exists(Required(opts, "scenefile")))
                throw new FileNotFoundException("input '" + opts["scenefile"] + "' does not exist");
            return Path.GetFileName(opts["scenefile"]).Split('.')[0];
        }

        /// <summary>The non-empty lines of a list file, with the system's separator.</summary>
        private static string[] Lines(string list)
        {
            return File.ReadAllLines(list).Select(l => l.Trim().Replace('\\', Path.DirectorySeparatorChar)).Where(l => l.Length > 0).ToArray();
        }

        /// <summary>
        /// The input files the options name (lists split at commas, gaps left out) and those listed by
        /// -cutlistFile and -animlist; each one must exist.
        /// </summary>
        private static List<string> Inputs(Dictionary<string, string> opts)
        {
            List<string> inputs = INPUTS.Where(k => opts.ContainsKey(k) && opts[k].Length > 0)
                .SelectMany(k => opts[k].Split(',')).Select(f => f.Trim()).Where(f => f.Length > 0 && !IsDuration(f)).ToList();
            foreach (string list in new[] { "cutlistFile", "animlist" }.Where(opts.ContainsKey))
                inputs.AddRange(Lines(opts[list]));
            string missing = inputs.FirstOrDefault(f => !File.Exists(f));
            if (missing != null)
                throw new FileNotFoundException("input '" + missing + "' does not exist");
            return inputs;
        }

        /// <summary>A number in a list of animations or clips: a gap of that many seconds, not a file.</summary>
        private static bool IsDuration(string entry)
        {
            double seconds;
            return Double.TryParse(entry, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out seconds);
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

        /// <summary>
        /// Cut files joined: the first one, with the items (objects, events, ...) of the others' lists
        /// appended and their total durations added; elements only a later file has are taken over.
        /// </summary>
        private static XDocument Join(IEnumerable<XDocument> documents)
        {
            XDocument result = null;
            foreach (XDocument document in documents)
            {
                if (result == null)
                {
                    result = new XDocument(document);
                    continue;
                }
                foreach (XElement element in document.Root.Elements())
                {
                    XElement target = result.Root.Element(element.Name);
                    if (target == null)
                        result.Root.Add(new XElement(element));
                    else if (element.Elements("Item").Any()) // an item both files hold is kept once
                        target.Add(element.Elements("Item").Where(i => !target.Elements("Item").Any(t => XNode.DeepEquals(t, i)))
                            .Select(i => new XElement(i)).ToList());
                    else if (element.Name == "fTotalDuration")
                        target.SetAttributeValue("value", Double.Parse((string)target.Attribute("value") ?? "0") +
                            Double.Parse((string)element.Attribute("value") ?? "0"));
                }
            }
            if (result == null)
                throw new ArgumentException("no cut files to join");
            return result;
        }

        /// <summary>
        /// The light split of a scene folder (-cutFile's folder): for the cut file given (the whole scene,
        /// "data") and each shot of the folder (its cut file, or a rebuilt scene's shot folder with its cut file),
        /// "folder_name.lightxml" in the output folder holds the light file (-cutLight; when the scene has none,
        /// the light objects of the cut file), and each animated light's animation and clip are copied.
        /// </summary>
        private static void Split(Dictionary<string, string> opts, string output)
        {
            string cutFile = Required(opts, "cutFile");
            string lightFile = opts.ContainsKey("cutLight") ? opts["cutLight"] : String.Empty;
            XDocument lights;
            if (File.Exists(lightFile))
                lights = XDocument.Load(lightFile);
            else
            {
                lights = XDocument.Load(cutFile);
                XElement objects = lights.Root.Element("pCutsceneObjects");
                if (objects != null)
                    objects.Elements("Item").Where(i => !((string)i.Attribute("type") ?? String.Empty).Contains("Light")).Remove();
            }
            string folder = Path.GetDirectoryName(Path.GetFullPath(cutFile));
            Directory.CreateDirectory(output);
            foreach (string shot in Directory.GetFiles(folder, "*.cutxml").Where(f => !Path.GetFileName(f).StartsWith("data") || f == Path.GetFullPath(cutFile))
                .Concat(Directory.GetDirectories(folder).Where(d => File.Exists(Path.Combine(d, "data.cutxml")))))
                lights.Save(Path.Combine(output, Path.GetFileName(folder) + "_" + Path.GetFileNameWithoutExtension(shot) + ".lightxml"));
            XElement list = lights.Root.Element("pCutsceneObjects");
            foreach (XElement light in list != null ? list.Elements("Item").Where(i => (string)i.Attribute("type") == "rage__cutfAnimatedLightObject") : Enumerable.Empty<XElement>())
                foreach (string ext in new[] { ".anim", ".clip" })
                {
                    string file = Path.Combine(folder, (string)light.Element("cName") + ext);
                    if (File.Exists(file))
                        File.Copy(file, Path.Combine(output, Path.GetFileName(file)), true);
                }
        }

        /// <summary>
        /// The facial combine of -inputDir: each body animation with a clip and a face animation
        /// (faces/name_face.anim) is merged into the output folder, its clip pointed at the merged animation.
        /// </summary>
        private static string CombineItems(Dictionary<string, string> opts)
        {
            string dir = Required(opts, "inputDir");
            if (!Directory.Exists(dir))
                throw new DirectoryNotFoundException("folder '" + dir + "' does not exist");
            StringBuilder items = new StringBuilder();
            foreach (string anim in Directory.GetFiles(dir, "*.anim").OrderBy(f => f, StringComparer.Ordinal))
            {
                string name = Path.GetFileNameWithoutExtension(anim);
                if (File.Exists(Path.Combine(dir, name + ".clip")) && File.Exists(Path.Combine(dir, "faces", name + "_face.anim")))
                    items.AppendFormat("<CombineAnimsItem Include=\"$(inputDir)/{0}.anim\"><clipFile>$(inputDir)/{0}.clip</clipFile>" +
                        "<faceAnimFile>$(inputFaceDir)/{0}_face.anim</faceAnimFile><outputAnimFile>{0}.anim</outputAnimFile>" +
                        "<outputClipFile>$(outputDir)/{0}.clip</outputClipFile></CombineAnimsItem>", name);
            }
            return items.ToString();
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

        /// <summary>Every file and folder of one folder copied into another.</summary>
        private static void CopyFolder(string input, string output)
        {
            if (!Directory.Exists(input))
                throw new DirectoryNotFoundException("folder '" + input + "' does not exist");
            foreach (string file in Directory.GetFiles(input, "*", SearchOption.AllDirectories))
                Write(Path.Combine(output, file.Substring(input.TrimEnd(Path.DirectorySeparatorChar).Length + 1)), File.ReadAllBytes(file));
            Directory.CreateDirectory(output);
        }

        /// <summary>The path, its folder made.</summary>
        private static string Created(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            return path;
        }

        private static void Write(string path, byte[] content)
        {
            File.WriteAllBytes(Created(path), content);
        }
    }
}
