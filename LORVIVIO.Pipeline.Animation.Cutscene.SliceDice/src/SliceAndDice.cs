/*
 * Turns the cutpart shot list and the ShotDef reel metadata into time ranges, then drives external
 * command-line tools through the file system. Each master animation or clip is cropped per range
 * into pieces named name;index under outputDir\shot\name. The pieces in each folder are
 * concatenated in index order into one per-shot file. The per-shot files are then joined across
 * shots into scene-length files, and cut metadata is rebuilt per shot and concatenated. Every tool
 * runs through RunProcess, and any nonzero exit code makes the calling method return false at
 * once. Masters whose name ends in _face are routed into a faces subfolder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml;
using LORVIVIO.Base.Logging.Universal;

namespace LORVIVIO.Pipeline.Animation.Cutscene.SliceDice
{
    class SliceAndDice
    {
        #region Constants
        private static readonly String LOG_CTX = "Slice Dice";
        #endregion

        #region Structures

        /// <summary>
        /// One reel of a scene's metadata. Ranges holds start and end times in seconds, one pair
        /// per SourceTimeCode pair. AjustedRanges and DroppedTimes have the same length and are
        /// filled by ParseMetaFile from the gaps between consecutive ranges.
        /// </summary>
        public struct Item
        {
            public String Name;
            public String ShotName;
            public List<KeyValuePair<float, float>> Ranges;
            public List<KeyValuePair<float, float>> AjustedRanges;
            public List<float> DroppedTimes;
        }

        #endregion

        #region Private Processing functions

        /// <summary>
        /// Starts the tool hidden with standard output redirected, logs the command line and any
        /// output, and returns the exit code; callers treat only 0 as success. When the executable
        /// cannot be started, Process.Start throws and the exception reaches the caller.
        /// </summary>
        private static int RunProcess(String strExe, String strArgs, IUniversalLog log)
        {
            ProcessStartInfo psi = new ProcessStartInfo();
            psi.Arguments = strArgs;
            psi.FileName = strExe;
            psi.WindowStyle = ProcessWindowStyle.Hidden;
            psi.CreateNoWindow = true;
            psi.RedirectStandardOutput = true;
            psi.UseShellExecute = false;
            log.MessageCtx(LOG_CTX, (strExe + " " + strArgs));
            Process p = Process.Start(psi);
            // Output is read to the end before WaitForExit, because waiting first could stall if
            // the tool filled the pipe buffer while nothing was reading it.
            string strOutput = p.StandardOutput.ReadToEnd();
            p.WaitForExit();

            if (!(strOutput == null || strOutput == String.Empty))
                log.MessageCtx(LOG_CTX, strOutput);

            return p.ExitCode;
        }

        private static String[] SortByRangeIndex(String[] files)
        {
            // Sorts a copy, so the caller's array keeps its order. Ordering by the numeric suffix
            // puts piece 10 after piece 9, where an ordinal string sort would put it after piece
            // 1.
            String[] sorted = (String[])files.Clone();
            Array.Sort<String>(sorted, delegate(String a, String b) { return RangeIndexOf(a).CompareTo(RangeIndexOf(b)); });
            return sorted;
        }

        private static int RangeIndexOf(String file)
        {
            // The range index is the number at the end of the piece's name; the tool may write the
            // ";" of ";index" as another character.
            String name = Path.GetFileNameWithoutExtension(file);
            // Backs up over trailing digits only. Example: walk;12.anim becomes walk;12 and then
            // 12, and walk_3.clip gives 3. With no trailing digits the substring is empty,
            // TryParse fails and the index is 0.
            int start = name.Length;
            while (start > 0 && Char.IsDigit(name[start - 1]))
                --start;
            int value;
            int.TryParse(name.Substring(start), out value);
            return value;
        }

        #endregion // Private Processing functions
        
        #region EST File Processing

        /// <summary>
        /// Returns the text of every parts/Item/name node, lowercased, in document order. A file
        /// with no such nodes gives an empty array, and a malformed file throws from Load.
        /// </summary>
        public static String[] ParseCutPartFile(string filename)
        {
            XmlDocument cutfile = new XmlDocument();
            cutfile.Load(filename);
            
            XmlNodeList cutparts = cutfile.SelectNodes("/RexRageCutscenePartFile/parts/Item/name");
            List<String> parts = new List<String>();

            foreach (XmlNode node in cutparts)
            {
                parts.Add(node.InnerText.ToLower());
            }

            return parts.ToArray();
        }

        public static Dictionary<String, List<Item>> ParseMetaFile(String filename, String cutscene)
        {
            XmlDocument metafile = new XmlDocument();
            metafile.Load(filename);
            XmlNodeList reels = metafile.SelectNodes("/ShotDef/ReelList/Item");
            // dictionary of scene and shots associated with it
            Dictionary<String, List<Item>> dictionary = new Dictionary<String, List<Item>>();

            // build the dictionary of structures.
            foreach (XmlNode node in reels)
            { 
                XmlNode editNameField   = node.SelectSingleNode("EditName");        // cutscene
                XmlNode shotNameField   = node.SelectSingleNode("ShotName");        // ShotNames
                XmlNode sourceTimeField = node.SelectSingleNode("SourceTimeCode");
                // Time code items are consumed in pairs: each even index is a range start and the
                // next odd index is its end.
                XmlNodeList timeItems   = sourceTimeField.SelectNodes("Item");

                Item item = default(Item);
                item.Ranges         = new List<KeyValuePair<float, float>>();
                item.AjustedRanges  = new List<KeyValuePair<float, float>>();
                item.DroppedTimes   = new List<float>();
                // Both names are cut down to a lowercase file name without extension, so any
                // folder or extension in the XML is dropped before comparison.
                item.Name           = Path.GetFileNameWithoutExtension(editNameField.InnerText).ToLower();
                item.ShotName       = Path.GetFileNameWithoutExtension(shotNameField.InnerText).ToLower();

                // Only reels whose EditName matches the cutscene argument, ignoring case, are
                // kept; other reels are skipped before their time codes are converted.
                if (String.Compare(item.Name, cutscene, true) == 0)
                {
                    for (int i = 0; i < timeItems.Count; i += 2)
                    {
                        XmlNode starthr  = timeItems[i].SelectSingleNode("Hour");
                        XmlNode startmin = timeItems[i].SelectSingleNode("Minute");
                        XmlNode startsec = timeItems[i].SelectSingleNode("Second");
                        XmlNode startfrm = timeItems[i].SelectSingleNode("Frame");

                        // Converts to seconds at 30 frames per second. For example, 1 min 2 s
                        // 15 frames gives 60 + 2 + 0.5 = 62.5.
                        float start = (float)(System.Convert.ToDouble(starthr.Attributes["value"].Value) * 3600d +
                                       System.Convert.ToDouble(startmin.Attributes["value"].Value) * 60d +
                                       System.Convert.ToDouble(startsec.Attributes["value"].Value) +
                                       System.Convert.ToDouble(startfrm.Attributes["value"].Value) / 30d);

                        XmlNode endhr  = timeItems[i + 1].SelectSingleNode("Hour");
                        XmlNode endmin = timeItems[i + 1].SelectSingleNode("Minute");
                        XmlNode endsec = timeItems[i + 1].SelectSingleNode("Second");
                        XmlNode endfrm = timeItems[i + 1].SelectSingleNode("Frame");

                        float end = (float)(System.Convert.ToDouble(endhr.Attributes["value"].Value) * 3600d +
                                     System.Convert.ToDouble(endmin.Attributes["value"].Value) * 60d +
                                     System.Convert.ToDouble(endsec.Attributes["value"].Value) +
                                     System.Convert.ToDouble(endfrm.Attributes["value"].Value) / 30d);

                        // The three lists grow together with one entry per pair, so one index
                        // refers to the same range in each; the loop below replaces placeholders
                        // from the gaps.
                        item.Ranges.Add(new KeyValuePair<float, float>(start, end));
                        item.AjustedRanges.Add(new KeyValuePair<float, float>(0.0f, 0.0f));
                        item.DroppedTimes.Add(0.0f);
                    }

                    // Accumulates the gap before each range and shifts that range back by the
                    // running total. Example: ranges (10,20), (25,30) and (40,50) give droppedTime
                    // 5 and then 15. That makes AjustedRanges[1] (20,25) and [2] (25,35), and
                    // DroppedTimes[0] 5 and [1] 15, while AjustedRanges[0] keeps its (0,0)
                    // placeholder.
                    float droppedTime = 0.0f;
                    for (int i = 1; i < item.Ranges.Count; i++)
                    {
                        droppedTime += item.Ranges[i].Key - item.Ranges[i - 1].Value;
                        item.AjustedRanges[i] = new KeyValuePair<float, float>(item.Ranges[i].Key - droppedTime, item.Ranges[i].Value - droppedTime);
                        item.DroppedTimes[i - 1] = droppedTime;
                    }

                    // Reels are grouped by lowercased EditName in file order; since only matches
                    // are kept, every key is the cutscene name in lowercase.
                    if (dictionary.ContainsKey(item.Name))
                    {
                        dictionary[item.Name].Add(item);
                    }
                    else
                    {
                        dictionary.Add(item.Name, new List<Item>());
                        dictionary[item.Name].Add(item);
                    }
                }
            }

            return dictionary;
        }  

        #endregion

        #region Processing Calls

        /// <summary>
        /// Cuts every master animation to each of the shot's ranges, then concatenates the pieces.
        /// For each range it writes two temporary list files, one with master paths and one with
        /// the matching output paths, and calls animedit once with a crop from the range's start to
        /// its end in seconds. Pieces for range n end in ;n, so the second phase can restore range
        /// order.
        /// </summary>
        public static bool GenerateShotAnimationsToRange(String animEditExe, String animConcatExe, String[] animFiles, 
                                                         String outputDir, String shotName, List<KeyValuePair<float, float>>ranges, 
                                                         IUniversalLog log)
        {    
            int index = 0;
            foreach (KeyValuePair<float, float> range in ranges)
            {
                String animFile = Path.GetTempFileName();
                String outFile  = Path.GetTempFileName();
                TextWriter animWriter = new StreamWriter(animFile);
                TextWriter outWriter = new StreamWriter(outFile);
                
                foreach (String animFilename in animFiles)
                {
                    // create the directory
                    String newOutDir = Path.Combine(outputDir, shotName, Path.GetFileNameWithoutExtension(animFilename).ToLower());
                    if (!Directory.Exists(newOutDir))
                        Directory.CreateDirectory(newOutDir);      
          
                    animWriter.WriteLine(animFilename);
                    // Example: master C:\in\Body.anim, shot s01 and range index 2 give
                    // C:\out\s01\body\body;2. The directory is created first so the tool can write
                    // into it.
                    outWriter.WriteLine(Path.Combine(newOutDir, Path.GetFileNameWithoutExtension(animFilename).ToLower()) + String.Format(";{0}", index));
                }
                // The writers are closed before the tool runs so the list files are flushed and no
                // longer held open.
                animWriter.Close();
                outWriter.Close();

                String argument = String.Format("-animlist=\"{0}\" -outlist=\"{1}\" -op crop={2},{3} -nopopups", animFile, outFile, range.Key, range.Value);

                if (RunProcess(animEditExe, argument, log) != 0)
                    return false;

                index++;
            }

            // Every subdirectory of the shot folder except faces is concatenated, including
            // folders filled by an earlier call for the same shot, so the face pass also
            // concatenates the body folders again.
            String[] dirFiles = Directory.GetDirectories(Path.Combine(outputDir, shotName));
            foreach (String entry in dirFiles)
            {
                String dirName = Path.GetFileName(entry);
                if (dirName != "faces")
                {
                    String[] dirAnimFiles = SortByRangeIndex(Directory.GetFiles(entry, "*.anim"));
                    // create the directory if we need to
                    String newOutputDir = Path.Combine(outputDir, shotName, dirName.EndsWith("_face")? "faces": String.Empty);
                    if (!Directory.Exists(newOutputDir))
                        Directory.CreateDirectory(newOutputDir);
                    
                    String argument = String.Format(@"-anims=""{0}"" -out=""{1}"" -overlap=0 -absolutemover -superset -nopopups", String.Join(",", dirAnimFiles), Path.Combine(outputDir, shotName, dirName.EndsWith("_face")? "faces": String.Empty, dirName));

                    if (RunProcess(animConcatExe, argument, log) != 0)
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Uses the same two phases as GenerateShotAnimationsToRange but without list files.
        /// clipedit runs once per master and range, writing shot\name\name;index, and clipconcat
        /// then joins each folder's .clip pieces in index order.
        /// </summary>
        public static bool GenerateShotClipsToRange(String clipEditExe, String clipConcatExe, String[] files, 
                                                    String outputDir, String shotName, List<KeyValuePair<float, float>> ranges, 
                                                    IUniversalLog log)
        {          
            int index = 0;
            foreach (KeyValuePair<float, float> range in ranges)
            {     
                foreach(String entry in files)
                {
                    if(!Directory.Exists(Path.Combine(outputDir, shotName, Path.GetFileNameWithoutExtension(entry).ToLower())))
                        Directory.CreateDirectory(Path.Combine(outputDir, shotName, Path.GetFileNameWithoutExtension(entry).ToLower()));

                    // {1} appears twice, so the output path is passed both as -out and as the last
                    // field of -clipanimation, after the range start and end.
                    String editArgument = String.Format("-clips=\"{0}\" -out=\"{1}\" -clipanimation={2},{3},,\"{1}\"", entry, 
                                                     (Path.Combine(outputDir, shotName, Path.GetFileNameWithoutExtension(entry).ToLower(), Path.GetFileNameWithoutExtension(entry).ToLower()) + String.Format(";{0}", index)), 
                                                     range.Key, range.Value);

                    if (RunProcess(clipEditExe, editArgument, log) != 0)
                        return false;
                }

                index++; 
            }

            // clip concat
            String[] dirFiles = Directory.GetDirectories(Path.Combine(outputDir, shotName));
            foreach (String entry in dirFiles)
            {
                String dirName = Path.GetFileName(entry);
                if (dirName != "faces")
                {
                    String[] dirClipFiles = SortByRangeIndex(Directory.GetFiles(entry, "*.clip"));
                    String argument = String.Format(@"-clips=""{0}"" -out=""{1}"" -nopopups -hidealloc",
                                                        String.Join(",", dirClipFiles), Path.Combine(outputDir, shotName, dirName.EndsWith("_face") ? "faces" : String.Empty, dirName));

                    if (RunProcess(clipConcatExe, argument, log) != 0)
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Joins one master's per-shot results across all shots. Example: entries s01 and s02 with
        /// master body.anim read out\s01\body.anim and out\s02\body.anim and write out\body.anim. A
        /// master ending in _face reads and writes under faces instead. Entries are joined in the
        /// order given, which is cutpart order when called from Main.
        /// </summary>
        public static bool GenerateAnimationsToRange(String animConcatExe, String[] entries, String[] animFiles, String outputDirectory, IUniversalLog log)
        {
            foreach(String entry in animFiles)
            {
                List<String> newFilesList = new List<String>();
                // resolve files
                foreach(String e in entries)
                { 
                    newFilesList.Add( Path.Combine(outputDirectory, e, (Path.GetFileNameWithoutExtension(entry).EndsWith("_face")? "faces": String.Empty), Path.GetFileName(entry)));
                }

                // ensure face directory is present
                String finalOutputDirectory = Path.Combine(outputDirectory, (Path.GetFileNameWithoutExtension(entry).EndsWith("_face") ? "faces" : String.Empty));
                // The scene-level faces folder may not exist yet, so it is created before
                // animconcat writes into it.
                if (!Directory.Exists(finalOutputDirectory))
                    Directory.CreateDirectory(finalOutputDirectory);    

                String argument = String.Format(@"-anims=""{0}"" -out=""{1}"" -nopopups", String.Join(",", newFilesList), Path.Combine(outputDirectory, (Path.GetFileNameWithoutExtension(entry).EndsWith("_face") ? "faces" : String.Empty) ,Path.GetFileName(entry)) );

                if (RunProcess(animConcatExe, argument, log) != 0)
                    return false;
            }

            return true;
        }
                                                 
        /// <summary>
        /// Does the same as GenerateAnimationsToRange for .clip masters, using clipconcat: it reads
        /// outputDir\shot\file.clip for each shot and writes outputDir\file.clip, adding a faces
        /// segment only for _face masters.
        /// </summary>
        public static bool GenerateClipsToRange(String clipConcatExe, String[] entries, String[] clipFiles, String outputDirectory, IUniversalLog log)
        {
            foreach(String entry in clipFiles)
            {
                List<String> newFilesList = new List<String>();
                // resolve files
                foreach(String e in entries)
                { 
                    newFilesList.Add( Path.Combine(outputDirectory, e, (Path.GetFileNameWithoutExtension(entry).EndsWith("_face")? "faces": String.Empty), Path.GetFileName(entry)));
                }

                String argument = String.Format(@"-clips=""{0}"" -out=""{1}"" -nopopups -hidealloc", String.Join(",", newFilesList), Path.Combine(outputDirectory, (Path.GetFileNameWithoutExtension(entry).EndsWith("_face") ? "faces" : String.Empty) ,Path.GetFileName(entry)) );

                if (RunProcess(clipConcatExe, argument, log) != 0)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// For each shot, cutfrebuild combines shot.cutxml with data_master.cutxml and the metadata
        /// file into outputDir\shot, and then cutscene.rb is run on that folder by the ruby.exe
        /// found under RS_TOOLSROOT. Finally the shots' data_stream.cutxml files are listed in a
        /// temporary file and cutfconcat joins them into outputDir. The cutscene argument is passed
        /// through unchanged as -cutscene.
        /// </summary>
        public static bool GenerateShotMetaData(String cutfRebuildExe, String cutfConcatExe, String metaFile, String cutscene, String[] shots, String inputDir, String outputDir, String sceneName, String audio, IUniversalLog log)
        {
            foreach(String shot in shots)
            {
                String inputCutFile = Path.Combine(inputDir, shot + ".cutxml");
                String masterCutFile = Path.Combine(inputDir, "data_master.cutxml");
                String argument = String.Format(@"-cutFile=""{0}"" -masterFile=""{1}"" -metaFile=""{2}"" -outputDir=""{3}"" -cutscene={4} -shot={5}",
                    inputCutFile, masterCutFile, metaFile, Path.Combine(outputDir, shot), cutscene, shot);

                if (RunProcess(cutfRebuildExe, argument, log) != 0)
                    return false;

                String scriptArgument = String.Format(@"{0}/lib/util/motionbuilder/cutscene.rb --build --inputDir=""{1}"" --sectionMethod=0 --sceneName={2} --saveStreamOnly",
                                     Environment.GetEnvironmentVariable("RS_TOOLSROOT"), Path.Combine(outputDir, shot), sceneName);

                if (RunProcess(Environment.GetEnvironmentVariable("RS_TOOLSROOT") + "/bin/ruby/bin/ruby.exe", scriptArgument, log) != 0)
                    return false;
            }

            // run cutf concat
            String tempFile = Path.GetTempFileName();
            TextWriter cutListWriter = new StreamWriter(tempFile);
            foreach(String shot in shots)
            {
                // One path per line in the order of shots, which sets the order in which
                // cutfconcat joins them.
                cutListWriter.WriteLine(Path.Combine(outputDir, shot, "data_stream.cutxml"));
            }
            
            cutListWriter.Close();

            // audio is inserted as given; Main passes an empty string, so -audioFile receives an
            // empty value.
            String concatArgument = String.Format("-cutlistFile=\"{0}\" -outputDir=\"{1}\" -audioFile=\"{2}\" -hidealloc -internal", tempFile, outputDir, audio);

            if (RunProcess(cutfConcatExe, concatArgument, log) != 0)
                return false;

            return true;
        }
        #endregion // Processing Calls
    }
}
