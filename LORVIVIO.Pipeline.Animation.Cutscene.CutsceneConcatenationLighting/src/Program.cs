/*
 * Joins the light data of several cutscene shots into one light file in an output folder and
 * stretches each animated light's anim so that it spans the whole joined timeline. Main reads the
 * shot folders as a comma-separated list and passes them, with the paths of four external tools,
 * to CutsceneConcatLighting.Process. Process groups the shots by scene folder and checks that
 * static light names are unique across scenes. It then has the light-merge tool split each scene's
 * cut and light files into a shared temp folder, pads each animated light's anim with lead-in and
 * lead-out time taken from the other shots, and has the concat tool join the per-shot light files.
 * These steps run in that fixed order and stop at the first failure; only after all of them
 * succeed are attach and detach events in the joined file rewritten.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml;
using System.Diagnostics;
using LORVIVIO.Base;

namespace LORVIVIO.Pipeline.Animation.Cutscene.CutsceneConcatenationLighting
{
     /// <summary>
     /// One scene folder and the names of its shot folders that were listed.
     /// </summary>
     internal class PartEntry
    {
        /// <summary>
        /// Directory part of each shot path, as Path.GetDirectoryName returns it; AddPart matches
        /// new shots against it without regard to case.
        /// </summary>
        public String strParentFolder = string.Empty;
        /// <summary>
        /// Last path component of each shot in this scene, with everything from its last dot
        /// removed, in input order; for example "x/partA/shot.01" is stored as "shot".
        /// </summary>
        public List<String> shotEntries = new List<String>();
    }

    /// <summary>
    /// Handles one lighting concatenation per Process call. Reset at the start of Process clears
    /// the shot lists and the output folder so an instance can be reused; the tool paths and the
    /// log set in the constructor stay as they are.
    /// </summary>
    internal class CutsceneConcatLighting
    {
        #region Reference Variables

        /// <summary>
        /// Every step reports through this log without checking it, so it must not be null.
        /// </summary>
        LORVIVIO.Base.Logging.Universal.IUniversalLog log   = null;

        /// <summary>
        /// One entry per distinct scene folder, in order of first appearance.
        /// </summary>
        List<PartEntry> lstParts = new List<PartEntry>();
        /// <summary>
        /// Every shot path as given, with backslashes turned into slashes, in timeline order; a
        /// shot listed twice appears twice.
        /// </summary>
        List<String> lstOrderedParts = new List<String>();

        /// <summary>
        /// Executable paths for the four external tools, handed straight to Process.Start with no
        /// check; a tool that cannot be started shows up as a Win32Exception inside RunProcess.
        /// </summary>
        String strCutXMLConcatPath = string.Empty;
        String strLightMergePath = string.Empty;
        String strAnimConcatPath = string.Empty;
        String strClipConcatPath = string.Empty;

        /// <summary>
        /// Scratch folder under the user temp path. GetTempPath ends in a separator, so this gives
        /// for example "...\Temp\LightManager". Process empties and recreates it on every run, the
        /// split step writes into it, and the animated-light and join steps read from it.
        /// </summary>
        String strTempDir = System.IO.Path.GetTempPath() + "LightManager";
        /// <summary>
        /// Receives the padded anims, the clips and the joined data.lightxml; set by Process.
        /// </summary>
        String strOutputFolder = string.Empty;

        static readonly String LOG_CTX = "Cutscene Concatenation Lighting";

        #endregion

        /// <summary>
        /// CutsceneLightConcat Constructor.
        /// </summary>
        /// <param name="cutConcatExe"></param>
        /// <param name="cutLightMergeExe"></param>
        /// <param name="l"></param>
        public CutsceneConcatLighting(String cutConcatExe,
                                      String cutLightMergeExe,
                                      String animConcatExe,
                                      String clipConcatExe,
                                      LORVIVIO.Base.Logging.Universal.IUniversalLog universalLog)
        {
            // Paths are stored as given and first used when the steps run.
            strCutXMLConcatPath = cutConcatExe;
            strLightMergePath = cutLightMergeExe;
            strAnimConcatPath = animConcatExe;
            strClipConcatPath = clipConcatExe;
            log = universalLog;
        }

        /// <summary>
        /// Get animated lights from .cutxml file
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="lstLights"></param>
        private void GetAnimatedLights(String filename, ref List<String> lstLights)
        {
            // A scene without data.lightxml leaves the list untouched, so it simply has no
            // animated lights.
            if (!File.Exists(filename))
            {
                return;
            }

            XmlDocument doc = new XmlDocument();
            doc.Load(filename);

            // Only items of type rage__cutfAnimatedLightObject are taken; static
            // rage__cutfLightObject items are checked by ValidateLightsAreUnique instead.
            XmlNodeList lightList = doc.SelectNodes("/rage__cutfCutsceneFile2/pCutsceneObjects/Item[@type='rage__cutfAnimatedLightObject']");

            foreach (XmlNode node in lightList)
            {
                // Find the name
                String strName = node["cName"].InnerText;

                // Names are appended in document order and can repeat; the caller passes a fresh
                // list for each shot.
                lstLights.Add(strName);
            }
        }

        /// <summary>
        /// Reads the value attribute of fTotalDuration from a cut file. If the text fails to parse,
        /// the result is 0 and false. ProcessAnimatedLights ignores the return value, so such a
        /// shot counts as zero length.
        /// </summary>
        private bool GetDurationFromCutFile(String strCutFile, out double fDuration)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(strCutFile);

            XmlNode node = doc.SelectSingleNode("/rage__cutfCutsceneFile2/fTotalDuration/@value");

            double dValue = 0.0f;
            // double.TryParse without a culture argument uses the current culture's number format.
            if (double.TryParse(node.Value, out dValue))
            {

                // The parsed value passes through float, so only single precision is kept.
                fDuration = (float)dValue;
                return true;
            }
            else
            {
                fDuration = 0.0f;
                return false;
            }
        }

        /// <summary>
        /// Validate names are unique across all folders
        /// </summary>
        private bool ValidateLightsAreUnique()
        {
            // Stays true until the first clash, but the loop goes on, so every duplicate is logged
            // before false is returned.
            bool bValid = true;

            // Keys are lower-cased light names and values are the light file that first defined
            // each one, so "Key01" and "key01" clash.
            Dictionary<String, String> dictLights = new Dictionary<String, String>();


            for (int i = 0; i < lstParts.Count; i++)
            {
                // Each scene folder is read once, however many shots it has, so a scene's light
                // used in several shots is not a clash; a scene without a light file is skipped.
                String strLightPath = Path.Combine(lstParts[i].strParentFolder, "data.lightxml");
                if (File.Exists(strLightPath))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(strLightPath);

                    XmlNodeList lightList = doc.SelectNodes("/rage__cutfCutsceneFile2/pCutsceneObjects/Item[@type='rage__cutfLightObject']");

                    foreach (XmlNode node in lightList)
                    {
                        // Find the name
                        String strName = node["cName"].InnerText;
                        // A name repeated within one file also counts as a clash, and its message
                        // names the same path twice.
                        if (dictLights.ContainsKey(strName.ToLower()))
                        {
                            // Duplicate light found
                            {
                                String strValue = String.Empty;
                                dictLights.TryGetValue(strName.ToLower(), out strValue);

                                log.ErrorCtx(LOG_CTX,
                                    "Light object '{0}' in '{1}' is already defined in '{2}'",
                                    strName,
                                    strLightPath, 
                                    strValue);
                            }
                            bValid = false;
                        }
                        else
                        {
                            dictLights.Add(strName.ToLower(), strLightPath);
                        }
                    }
                }
            }

            if (bValid)
            {
                log.MessageCtx(LOG_CTX,
                    "Lights validated as unique");
            }

            return bValid;
        }

        /// <summary>
        /// Join split anim and clip files together
        /// </summary>
        /// <returns></returns>
        private bool ProcessAnimatedLights()
        {
            // Enumerate the ordered list
            for (int shotIndex = 0; shotIndex < lstOrderedParts.Count; shotIndex++)
            {
                // Only the scene folder above each shot folder is used here, so two shots of the
                // same scene read the same data.lightxml.
                String strLightPath = Path.Combine(Path.GetDirectoryName(lstOrderedParts[shotIndex]), "data.lightxml");

                // A fresh list for each shot keeps lights from one scene out of another scene's
                // padding.
                List<String> lstLights = new List<String>();
                GetAnimatedLights(strLightPath, ref lstLights);

                log.MessageCtx(LOG_CTX,
                    "'{0}' has '{1}' animated lights",
                    strLightPath,
                    lstLights.Count);


                // Get the time durations before and after this shot
                List<double> lstDuration = new List<double>();
                // Shots whose scene has no animated lights skip the duration pass, so their
                // data_stream.cutxml files are only read when some other shot needs them.
                if (lstLights.Count > 0)
                {
                    double fBeforeShot = 0.0f;
                    double fAfterShot = 0.0f;
                    // Every shot, this one included, is visited to build the layout. For three
                    // shots of 10, 20 and 30 seconds and shotIndex 1 this gives [10, -1, 30];
                    // shotIndex 0 gives [-1, 50]; the last shot gives [30, -1]; a lone shot gives
                    // [-1].
                    for (int i = 0; i < lstOrderedParts.Count; i++)
                    {
                        String strFile = Path.Combine(lstOrderedParts[i], "data_stream.cutxml");
                        if(!File.Exists(strFile))
                        {
                            log.ErrorCtx(LOG_CTX, "Unable to find file '{0}'", strFile);
                            // Any shot missing its data_stream.cutxml aborts the whole step, even
                            // a shot whose own scene has no animated lights.
                            return false;
                        }
                        double duration = 0.0f;
                        GetDurationFromCutFile(strFile, out duration);

                        if (i < shotIndex)
                        {
                            fBeforeShot+=duration;
                        }

                        if (i == shotIndex)
                        {
                            // Neighbour time of zero is left out, so a shot preceded only by
                            // zero-length shots is treated as opening the timeline.
                            if (fBeforeShot != 0.0f)
                            {
                                lstDuration.Add(fBeforeShot);
                            }
                            // -1 marks this shot's place among the neighbour durations; the
                            // branches below find it by testing for that exact value.
                            lstDuration.Add(-1.0f);
                        }

                        if (i > shotIndex)
                        {
                            fAfterShot+=duration;
                        }

                        // The after-time is complete only once the last shot has been added, so it
                        // is appended here and not earlier.
                        if (i == lstOrderedParts.Count - 1)
                        {
                            if (fAfterShot != 0.0f)
                            {
                                lstDuration.Add(fAfterShot);
                            }
                        }
                    }



                    for (int i = 0; i < lstLights.Count; i++)
                    {
                        // animated light anim exists
                        String strAnimFile = Path.Combine(strTempDir, lstLights[i] + ".anim");
                        // Anim and clip files are looked up in the temp folder by light name
                        // alone; a light with neither file is skipped without error.
                        if (File.Exists(strAnimFile))
                        {
                            // A single entry means this shot is the whole timeline, so the anim is
                            // copied unchanged over any earlier output of the same name.
                            if (lstDuration.Count == 1)
                            {
                                String strOutputAnim = strOutputFolder + "/" + lstLights[i] + ".anim";
                                if (File.Exists(strOutputAnim))
                                {
                                    File.Delete(strOutputAnim);
                                }
                                File.Copy(strAnimFile, strOutputAnim);
                            }
                            else if (lstDuration.Count == 2)
                            {
                                // The shot opens the timeline, so the anim tool gets the time of
                                // all later shots as lead-out.
                                if (lstDuration[0] == -1.0f && lstDuration[1] != -1.0f)
                                {
                                    // Switchover is at the start of the shot
                                    String strOut = String.Empty;
                                    if (!RunProcess(strAnimConcatPath, 
                                        "-anims=" +
                                         strAnimFile +
                                         " -leadout=" + lstDuration[1] +
                                         " -overlap=0" +
                                         " -out=" + Path.Combine(strOutputFolder, lstLights[i]) +
                                         " -absolutemover" +
                                         " -superset" +
                                         " -nopopups",
                                         out strOut, 
                                         true))
                                    {
                                        return false;
                                    }
                                }
                                // The shot closes the timeline, so the anim tool gets the time of
                                // all earlier shots as lead-in.
                                if (lstDuration[0] != -1.0f && lstDuration[1] == -1.0f)
                                {
                                    // Switchover is at the end of the shot
                                    String strOut = String.Empty;
                                    if (!RunProcess(strAnimConcatPath, 
                                        "-anims=" +
                                        strAnimFile +
                                        " -leadin=" + lstDuration[0] +
                                        " -overlap=0" +
                                        " -out=" + Path.Combine(strOutputFolder, lstLights[i]) +
                                        " -absolutemover" +
                                        " -superset" +
                                        " -nopopups",
                                        out strOut, 
                                        true))
                                    {
                                        return false;
                                    }
                                }
                            }
                            else if (lstDuration.Count == 3 && lstDuration[1] == -1.0f)
                            {
                                // GetTempFileName creates an empty file to reserve a name; it is
                                // deleted at once so that the tool can write that path itself.
                                String strTempOutputAnim =  Path.GetTempFileName();

                                File.Delete(strTempOutputAnim);

                                // Switchover in the middle of clip
                                String strOut = String.Empty;
                                // The first pass adds the lead-in into the temp file; the second
                                // pass reads that file back and adds the lead-out into the output
                                // folder.
                                if (!RunProcess(strAnimConcatPath, 
                                    "-anims=" +
                                     strAnimFile +
                                     " -leadin=" + lstDuration[0] +
                                     " -overlap=0" +
                                     " -out=" + strTempOutputAnim +
                                     " -absolutemover" +
                                     " -superset" +
                                     " -nopopups",
                                     out strOut, 
                                     true))
                                {
                                    return false;
                                }
                                if (!RunProcess(strAnimConcatPath, 
                                    "-anims=" +
                                     strTempOutputAnim +
                                     " -leadout=" + lstDuration[2] +
                                     " -overlap=0" +
                                     " -out=" + Path.Combine(strOutputFolder, lstLights[i]) +
                                     " -absolutemover" +
                                     " -superset" +
                                     " -nopopups",
                                     out strOut, 
                                     true))
                                {
                                    DeleteFile(strTempOutputAnim);
                                    return false;
                                }

                                // The intermediate anim is removed once the final one is written.
                                DeleteFile(strTempOutputAnim);
                            }
                        }

                        // animated light clip exists
                        String strClipFile = Path.Combine(strTempDir, lstLights[i] + ".clip");
                        // Clips go through the clip tool with no timing arguments, whatever the
                        // layout.
                        if (File.Exists(strClipFile))
                        {
                            String strOut = String.Empty;
                            if (!RunProcess(strClipConcatPath,
                                "-clips=" + strClipFile +
                                " -hidealloc" +
                                " -nopopups" +
                                " -out=" + Path.Combine(strOutputFolder, lstLights[i]),
                                out strOut, 
                                true))
                            {
                                // The first failing tool call stops the whole step; outputs
                                // already written for earlier lights stay in place.
                                return false;
                            }
                        }
                    }
                }
            }

            return true;
        }


        /// <summary>
        /// Read the filename and create a PartEntry for it
        /// </summary>
        /// <param name="filename"></param>
        private void AddPart(String filename)
        {
            // Unifying the separators lets JoinLightFiles split the path on '/' and keeps one form
            // in lstOrderedParts.
            filename = filename.Replace("\\", "/");
            // Every call adds to the ordered list, so it keeps the timeline order and any
            // duplicates.
            lstOrderedParts.Add(filename);

            // First check to see if we already have it
            for (int i = 0; i < lstParts.Count; i++)
            {
                // Shots share a PartEntry when their directory parts match ignoring case, for
                // example "x/partA/shot01" and "X/PARTA/shot02".
                if (string.Compare(Path.GetDirectoryName(filename), lstParts[i].strParentFolder, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    lstParts[i].shotEntries.Add(Path.GetFileNameWithoutExtension(filename));
                    return;
                }
            }

            PartEntry part = new PartEntry();
            part.strParentFolder = Path.GetDirectoryName(filename);
            part.shotEntries.Add(Path.GetFileNameWithoutExtension(filename));

            lstParts.Add(part);
        }

        /// <summary>
        /// Helper function for running a process
        /// </summary>
        /// <param name="strExe"></param>
        /// <param name="strArguments"></param>
        /// <param name="strOutput"></param>
        /// <returns></returns>
        private bool RunProcess(String strExe, String strArguments, out String strOutput, bool bWaitForExit)
        {
            try
            {
                Process proc = new Process();

                proc.StartInfo.FileName = strExe;
                proc.StartInfo.Arguments = strArguments;
                proc.StartInfo.CreateNoWindow = true;
                proc.StartInfo.UseShellExecute = false;
                // Standard output is redirected so the tool's text can be logged; standard error
                // is not captured.
                proc.StartInfo.RedirectStandardOutput = true;

                proc.Start();

                log.MessageCtx(LOG_CTX,
                    "{0} : {1}",
                    strExe,
                    strArguments);

                strOutput = String.Empty;
                if (bWaitForExit)
                {
                    // Reading all output before WaitForExit keeps the child process from blocking
                    // on a full output pipe.
                    strOutput = proc.StandardOutput.ReadToEnd();
                    proc.WaitForExit();   

                    log.MessageCtx(LOG_CTX, strOutput);

                    // A non-zero exit code counts as failure, although its output has already been
                    // logged.
                    if (proc.ExitCode != 0)
                    {
                        return false;
                    }
                }
                // Without waiting, success only means that the process started; every call in this
                // class passes true.
                return true;
            }
            catch (System.ComponentModel.Win32Exception e)
            {
                // Only Win32Exception, for example an executable that cannot be found or started,
                // is caught here; other exceptions reach the handler in Main.
                log.ToolExceptionCtx(LOG_CTX,
                    e,
                    "Unhandled Exception during process {0} args: {1}",
                     strExe,
                     strArguments);
            }
            strOutput = String.Empty;
            return false;
        }

        /// <summary>
        /// Split cut / light files across each folder
        /// </summary>
        /// <returns></returns>
        private bool SplitLightFiles()
        {
            // Runs once per scene folder, not once per shot, and writes all results into the
            // shared temp folder that the animated-light and join steps later read.
            foreach (var part in lstParts)
            {
                String strOutput = string.Empty;
                if (!RunProcess(strLightMergePath, 
                        "-split" +
                        " -cutFile=" + Path.Combine(part.strParentFolder, "data.cutxml") +
                        " -cutLight=" + Path.Combine(part.strParentFolder, "data.lightxml") +
                        " -hidealloc" +
                        " -out=" + strTempDir,
                        out strOutput,
                        true))
                {
                    // The first failing scene stops the step, and the later scenes are not split.
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Use Cutscene_Concatenation.exe to combine the sections together
        /// </summary>
        /// <returns></returns>
        private bool JoinLightFiles()
        {
            // A temp text file holds the cut list for the concat tool, one light file path per
            // shot in timeline order.
            String strTemp = Path.GetTempFileName();

            TextWriter tw = new StreamWriter(strTemp);

            for (int i = 0; i < lstOrderedParts.Count; i++)
            {
                String strPart = lstOrderedParts[i];
                // The shot path needs at least one '/' because the second-to-last component is
                // taken as the scene folder name.
                String[] strSplit = strPart.Split('/');
                // The name is parent folder + "_" + shot name. For the shot folder "x/partA/shot01"
                // this gives "<temp>\partA_shot01.lightxml". It must match the names the split step
                // produces.
                String strLine = 
                    strTempDir + "\\" + strSplit[strSplit.Length - 2] + "_" + Path.GetFileNameWithoutExtension(lstOrderedParts[i]) + ".lightxml";
                tw.WriteLine(strLine);
            }

            // The writer is closed before the tool runs so that every line is on disk when the
            // tool reads the list.
            tw.Close();


            String strOutput = string.Empty;
            // The concat tool writes the joined data.lightxml straight into the output folder.
            if(!RunProcess(strCutXMLConcatPath, 
                "-cutlistFile=" + strTemp +
                " -outputCutfile=" + Path.Combine(strOutputFolder, "data.lightxml") +
                " -outputDir=" + strOutputFolder +
                " -hidealloc" +
                " -external" +
                " -nopopups",
                out strOutput,
                true))
            {
                // The list file is removed whether the tool succeeds or fails.
                File.Delete(strTemp);
                return false;
            }
            File.Delete(strTemp);
            return true;
        }

        /// <summary>
        /// Rewrites the joined output in place: every object-id event whose iEventId is 22 or 23
        /// gets iObjectId -2, and all other events are kept. It loads the file that JoinLightFiles
        /// writes, so it must run after that step.
        /// </summary>
        private void UpdateObjectsToAnimationManager()
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(Path.Combine(strOutputFolder, "data.lightxml"));
            XmlNodeList lightList = doc.SelectNodes("/rage__cutfCutsceneFile2/pCutsceneEventList/Item[@type='rage__cutfObjectIdEvent']");

            foreach (XmlNode node in lightList)
            {
                // Check for Attach or Detach
                if (node["iEventId"].Attributes["value"].Value == "22" || node["iEventId"].Attributes["value"].Value == "23")
                {
                    node["iObjectId"].Attributes["value"].Value = "-2";
                }
            }

            doc.Save(Path.Combine(strOutputFolder, "data.lightxml"));
        }

        /// <summary>
        /// Validate each folder has a data.lightxml file
        /// </summary>
        /// <returns></returns>
        private bool ValidateLightFilesExist()
        {
            // Only warns: it returns true in every case and Process ignores the result, so a
            // missing light file never stops the run at this point.
            foreach (var part in lstParts)
            {
                if (!File.Exists(string.Format("{0}\\data.lightxml", part.strParentFolder)))
                {
                    log.WarningCtx(LOG_CTX,
                        "Unable to find light file for '{0}'. Dummy file will be created.",
                        part.strParentFolder);
                }
                // Each expected path is logged, found or not.
                log.MessageCtx(LOG_CTX, string.Format("{0}\\data.lightxml", part.strParentFolder));
            }

            return true;
        }

        /// <summary>
        /// Processes the specified strings, each one is assumed to contain 
        /// a path to a number of cutscene files (data.cutxml, data.anim etc)
        /// from a shot. The order the strings are added is the order the
        /// shots are exported.
        /// </summary>
        /// <param name="folders"></param>
        /// <param name="output"></param>
        public bool Process(String[] folders, String output)
        {
            // Reset member data to ensure it is clear
            Reset();

            // Clear out temp directory
            DeleteFolderAndContents(strTempDir);
            // Wiping and then recreating the folder keeps files from an earlier run out of the
            // split and join steps; failures in either call are swallowed.
            CreateDirectory(strTempDir);
            strOutputFolder = output;

            // The order of the folders given becomes the timeline order for padding and joining.
            foreach (var folder in folders)
            {
                AddPart(folder);
            }

            ValidateLightFilesExist();

            bool bSuccess = true;
            // The && chain short-circuits, so each step runs only if all earlier ones succeeded;
            // the split step must fill the temp folder before the animated-light and join steps
            // read from it.
            bSuccess = bSuccess && ValidateLightsAreUnique();
            bSuccess = bSuccess && SplitLightFiles();
            bSuccess = bSuccess && ProcessAnimatedLights();
            bSuccess = bSuccess && JoinLightFiles();
            if (bSuccess)
            {
                // Runs only after a full success, because it edits the file that the join step
                // writes.
                UpdateObjectsToAnimationManager();
            }

            return bSuccess;
        }

        /// <summary>
        /// Clear each data member & reset to default values
        /// </summary>
        private void Reset()
        {
            // The tool paths, the log and the temp folder path are not changed.
            lstParts.Clear();
            lstOrderedParts.Clear();
            strOutputFolder = String.Empty;
        }

        /// <summary>
        /// Creates a directory (won't stop on exceptions)
        /// </summary>
        /// <param name="folder"></param>
        private void CreateDirectory(String folder)
        {
            try
            {
                // Any failure is swallowed, so Process carries on even if the folder could not be
                // made.
                System.IO.Directory.CreateDirectory(folder);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Deletes a folder and all of its contents (won't stop on exceptions)
        /// </summary>
        /// <param name="folder"></param>
        private void DeleteFolderAndContents(String folder)
        {
            try
            {
                // On the first run the folder may not exist yet; the exception thrown then is
                // swallowed like any other.
                System.IO.Directory.Delete(folder, true);
            }
            catch (Exception) { }
        }

        private void DeleteFile(String file)
        {
            try
            {
                // Errors are swallowed, so a file that cannot be deleted stays behind silently.
                System.IO.File.Delete(file);
            }
            catch (Exception) { }
        }
    }

    class Program
    {
        #region Reference Variables

        /// <summary>
        /// Long option names accepted on the command line; all except the task name are declared as
        /// required.
        /// </summary>
        private static readonly String OPTION_INPUTDIR = "inputdir";
        private static readonly String OPTION_OUTPUTDIR = "outputdir";
        private static readonly String OPTION_ANIMCONCAT = "animconcat";
        private static readonly String OPTION_CLIPCONCAT = "clipconcat";
        private static readonly String OPTION_CUTCONCAT = "cutconcat";
        private static readonly String OPTION_LIGHTMERGE = "cutlightmerge";
        private static readonly String OPTION_TASK_NAME = "taskname";

        private static readonly String LOG_CTX = "Cutscene Concatenation Lighting";

        #endregion

        [STAThread]
        static int Main(string[] args)
        {
            // Logging is set up before anything else so that failures in option parsing are
            // logged; the finally block shuts it down.
            LORVIVIO.Base.Logging.LogFactory.Initialize();
            LORVIVIO.Base.Logging.LogFactory.CreateApplicationConsoleLogTarget();
            LORVIVIO.Base.Logging.Universal.IUniversalLog log =
                 LORVIVIO.Base.Logging.LogFactory.CreateUniversalLog("CutsceneConcatenationLighting");

            try
            {
                // Builds the parser from seven long options and the raw arguments.
                LORVIVIO.Base.OS.Getopt opts = new LORVIVIO.Base.OS.Getopt(args,
                    new LORVIVIO.Base.OS.LongOption[]{
                        new LORVIVIO.Base.OS.LongOption(OPTION_INPUTDIR, LORVIVIO.Base.OS.LongOption.ArgType.Required, "Input directory."),
                        new LORVIVIO.Base.OS.LongOption(OPTION_OUTPUTDIR, LORVIVIO.Base.OS.LongOption.ArgType.Required, "Output directory."),
                        new LORVIVIO.Base.OS.LongOption(OPTION_ANIMCONCAT, LORVIVIO.Base.OS.LongOption.ArgType.Required, "animconcat filename."),
                        new LORVIVIO.Base.OS.LongOption(OPTION_CLIPCONCAT, LORVIVIO.Base.OS.LongOption.ArgType.Required, "clipconcat filename."),
                        new LORVIVIO.Base.OS.LongOption(OPTION_CUTCONCAT, LORVIVIO.Base.OS.LongOption.ArgType.Required, "cutconcat filename."),
                        new LORVIVIO.Base.OS.LongOption(OPTION_LIGHTMERGE, LORVIVIO.Base.OS.LongOption.ArgType.Required, ""),
                         new LORVIVIO.Base.OS.LongOption(OPTION_TASK_NAME, LORVIVIO.Base.OS.LongOption.ArgType.Optional, 
                            "Asset Pipeline 3 Task Name."),
                    },
                    true);



                String strInput = opts[OPTION_INPUTDIR] as String;
                String strOutput = opts[OPTION_OUTPUTDIR] as String;
                String strAnimConcat = opts[OPTION_ANIMCONCAT] as String;
                String strClipConcat = opts[OPTION_CLIPCONCAT] as String;
                String strCutConcat = opts[OPTION_CUTCONCAT] as String;
                String strCutLightMerge = opts[OPTION_LIGHTMERGE] as String;
                // The task name is optional and becomes an empty string when it is absent.
                String strTaskName = (null == opts[OPTION_TASK_NAME] ? String.Empty : opts[OPTION_TASK_NAME] as String);

                // The task name goes both to the console and to the log when it is given.
                if (String.Empty != strTaskName)
                {
                    Console.WriteLine("TASK: {0}", strTaskName);
                    log.MessageCtx(LOG_CTX, "TASK: {0}", strTaskName);
                }

                CutsceneConcatLighting cutlightconcat = new CutsceneConcatLighting(strCutConcat,
                                                                                    strCutLightMerge,
                                                                                    strAnimConcat,
                                                                                    strClipConcat,
                                                                                    log);

                // The input directory option is a comma-separated list of shot folders in timeline
                // order. Empty entries from doubled or trailing commas are dropped.
                String[] strCutFiles = strInput.Split(new char[]{','},StringSplitOptions.RemoveEmptyEntries);

                // Process's boolean result maps directly onto the pipeline's success or failure
                // exit code.
                if(!cutlightconcat.Process(strCutFiles,strOutput))
                {
                    return (LORVIVIO.Pipeline.Core.Constants.Exit_Failure);
                }
                return (LORVIVIO.Pipeline.Core.Constants.Exit_Success);
            }
            catch (Exception ex)
            {
                // Any exception from parsing or processing is logged and turned into the failure
                // exit code rather than ending the program.
                log.ToolExceptionCtx(LOG_CTX, ex,
                             "Unhandled Exception during Cutscene Concatentation Lighting Process");
                return (LORVIVIO.Pipeline.Core.Constants.Exit_Failure);
            }
            finally
            {
                // Runs on every return path, including the exception path, so the log is always
                // shut down.
                LORVIVIO.Base.Logging.LogFactory.ApplicationShutdown();
            }
        }
    }
}
