using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Xml;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Xml;
using LORVIVIO.Base.Logging.Universal;
using System.ComponentModel;
using System.Threading;


namespace LORVIVIO.Pipeline.Animation.Cutscene.CutsceneConcatenation
{
    class CutsceneConcat
    {
        /// <summary>
        /// Prefix that every log message from this class carries, so its output can be picked out
        /// of a shared log.
        /// </summary>
        private static readonly String LOG_CTX = "Cutscene Concatenation";
        private IUniversalLog log;

        /// <summary>
        /// Counter for temp file names. It is reset to 0 at the start of each Process call.
        /// </summary>
        private int m_UniqueFileIdentifier;
        public int UniqueFileIdentifier
        {
            get
            {
                // The getter post-increments, so each read returns a new number. Reads from worker
                // threads must hold m_FileIdentifierLock, or two threads can be handed the same
                // number.
                return m_UniqueFileIdentifier++;
            }
        }
        private object m_FileIdentifierLock;

        /// <summary>
        /// One AnimConcatEntry per non-blank input folder, kept in the order of folderList. Runs
        /// and clip lists take their section order from this list.
        /// </summary>
        private ArrayList lstAnimConcatEntries = new ArrayList();
        /// <summary>
        /// File names (no directory) of every anim found in any folder. Matching is
        /// case-insensitive and each name is kept once.
        /// </summary>
        private ArrayList lstEveryPossibleAnim = new ArrayList();
        private ArrayList lstClipEntries = new ArrayList();
        /// <summary>
        /// One AnimRun per entry of lstEveryPossibleAnim, built by ProcessIntoRuns.
        /// </summary>
        private ArrayList lstRuns = new ArrayList();
    
        private string strAnimConcatPath = String.Empty;
        private string strClipConcatPath = String.Empty;
        private string strCutXMLConcatPath = String.Empty;
        
        /// <summary>
        /// Temp file name prefix. It holds the process id, so two instances running at once make
        /// different names and neither cleans up the other's files.
        /// </summary>
        private string TempFileNamePrefix = "cutsceneconcat" + System.Diagnostics.Process.GetCurrentProcess().Id + "_";
        private string OutputFolder;

        private List<Thread> ActiveThreads;
        /// <summary>
        /// Cap on how many worker threads run at once. For example, 8 logical processors give 10
        /// threads.
        /// </summary>
        private int MaximumThreads = Environment.ProcessorCount + 2;
        /// <summary>
        /// Shared result flag for worker threads. It is set to true before each phase, and workers
        /// only ever set it to false, so one failing thread fails the whole phase.
        /// </summary>
        private Boolean ProcessRunsSuccess;
        public Boolean Multithreaded = true;

        /// <summary>
        /// Constructor
        /// </summary>
        public CutsceneConcat(string concatExe, string clipconcatExe, string animconcatExe, IUniversalLog l)
        {
            ActiveThreads = new List<Thread>();

            strAnimConcatPath = animconcatExe;
            strClipConcatPath = clipconcatExe;
            strCutXMLConcatPath = concatExe;
            log = l;
        }

        /// <summary>
        /// Acts as a thread wrapper for ProcessRun()
        /// </summary>
        public void ProcessRunThread(Object run)
        {
            AnimRun animrun = (AnimRun)run;
            Boolean success = ProcessRun(animrun, OutputFolder);

            if (!success)
            {
                ProcessRunsSuccess = false;
            }
        }

        /// <summary>
        /// Acts as a thread wrapper for ConcatClip()
        /// </summary>
        public void ProcessClipThread(Object clip)
        {
            ClipEntry clipentry = (ClipEntry)clip;

            int retval = ConcatClip(clipentry, OutputFolder);

            if (retval == -1)
            {
                ProcessRunsSuccess = false;
            }
        }

        /// <summary>
        /// Processes folders for the anim concat and the clip concat.
        /// ProcessIntoRuns() takes the animations in the folders and gets them ready for the animconcat tool.
        /// CompressRuns() takes the anims in the runs and stuffs all the static positions together (instead of many static entries (which cause issue with the animconcat tool.. making bogus animations)).
        /// Then it loops through all the runs and calls ProcessRun() which calls animconcat on every run.
        /// Then it loops through all the clip entries and creates a clip for every anim that was concatenated.
        /// Finally it calls ConcatCutXML() which takes all the data_stream cut files and concatenates them correctly.
        /// </summary>
        public int Process(string[] folderList, string strOutputFolder, string strAudio, Int32 iSectionMethod, Int32 iSectionDuration)
        {
            // The counter and its lock are created fresh on every call, before any worker thread
            // can use them.
            m_UniqueFileIdentifier = 0;
            m_FileIdentifierLock = new object();

            // Clears leftovers from an earlier run before new temp files are made.
            DeleteAllTempFiles();
            // OutputFolder is set before the trailing separator is added below. The string-built
            // paths in ConcatCutXML rely on the separated form in strOutputFolder instead.
            OutputFolder = strOutputFolder;
            try
            {
                DateTime tmStart = DateTime.Now;

                // ConcatCutXML joins file names straight onto this path, so it must end in a
                // separator.
                if (!strOutputFolder.EndsWith("\\") && !strOutputFolder.EndsWith("/")) { strOutputFolder += "/"; }

                if (!ProcessFolders(folderList))
                {
                    return -1;
                }

                // Runs must be built before compression. Compression only merges paddings that sit
                // next to each other within one run.
                ProcessIntoRuns();
                CompressRuns();

                log.MessageCtx(LOG_CTX,"Processing {0} Runs.",lstRuns.Count);
                 
                if (Multithreaded)
                {   // Start threads loop
                    // Throttled launch loop. Finished threads are pruned, then new ones are
                    // started until the cap is reached. It spins without sleeping until every run
                    // has been started.
                    int i = 0;
                    ProcessRunsSuccess = true;
                    ActiveThreads.Clear();
                    while (i < lstRuns.Count)
                    {
                        for (int j = 0; j < ActiveThreads.Count; ++j)
                        {
                            Thread t = ActiveThreads[j];
                            if (!t.IsAlive)
                            {
                                ActiveThreads.RemoveAt(j);
                                // Step back so the element that slid into slot j is checked too.
                                --j;
                            }
                        }
                        for (; ActiveThreads.Count < MaximumThreads && i < lstRuns.Count; ++i)
                        {
                            Thread tt = new Thread(this.ProcessRunThread);
                            tt.Name = "Process Run Thread " + i;
                            ActiveThreads.Add(tt);

                            AnimRun run = (AnimRun)lstRuns[i];
                            log.MessageCtx(LOG_CTX, "Processing run: {0} - {1} entries - {2} / {3}", run.AnimName, run.Operations.Count, i + 1, lstRuns.Count);

                            tt.Start(run);
                        }
                    }

                    // Every worker must finish before the shared flag is read and before the clip
                    // phase starts.
                    foreach (Thread t in ActiveThreads)
                    {
                        t.Join();
                    }

                    if (!ProcessRunsSuccess)
                    {
                        return -1;
                    }

                    // The run threads have all been joined, so the counter and the flag can be
                    // reused for the clip phase.
                    i = 0;
                    ProcessRunsSuccess = true;

                    while (i < lstClipEntries.Count)
                    {
                        for (int j = 0; j < ActiveThreads.Count; ++j)
                        {
                            Thread t = ActiveThreads[j];
                            if (!t.IsAlive)
                            {
                                ActiveThreads.RemoveAt(j);
                                --j;
                            }
                        }
                        for (; ActiveThreads.Count < MaximumThreads && i < lstClipEntries.Count; ++i)
                        {
                            Thread tt = new Thread(this.ProcessClipThread);
                            tt.Name = "Process Clip Thread " + i;
                            ActiveThreads.Add(tt);

                            ClipEntry clip = (ClipEntry)lstClipEntries[i];
                            log.MessageCtx(LOG_CTX, "Concatting clips for: {0} - {1} / {2}", clip.ClipName, i+1, lstClipEntries.Count);
                            tt.Start(clip);
                        }
                    }

                    // All clip threads must finish before the cut files are merged, since failure
                    // is only known after the join.
                    foreach (Thread t in ActiveThreads)
                    {
                        t.Join();
                    }

                    if (!ProcessRunsSuccess)
                    {
                        return -1;
                    }

                } 
                else
                {   // Start non-threaded loop
                    for (int r = 0; r < lstRuns.Count; ++r)
                    {
                        AnimRun run = (AnimRun)lstRuns[r];
                        log.MessageCtx(LOG_CTX, "Processing run: {0} - {1} entries - {2} / {3}", run.AnimName, run.Operations.Count, r + 1, lstRuns.Count);
                        if (!ProcessRun(run, strOutputFolder))
                        {
                            return -1;
                        }
                    }

                    log.MessageCtx(LOG_CTX, "Concatenating Clips");

                    // Sequential path. It uses strOutputFolder, which has the trailing separator.
                    if (ConcatClips(strOutputFolder) == -1)
                    {
                        return -1;
                    }
                }

                // Multi-threaded and non-multithreaded code ends up here
                log.MessageCtx(LOG_CTX, "Concatenating Cut Files");

                // Runs on both paths, and only after every anim and clip has been written.
                if (ConcatCutXML(folderList, strOutputFolder, strAudio, iSectionMethod, iSectionDuration) == -1)
                {
                    return -1;
                }
        
                DateTime tmEnd = DateTime.Now;

                TimeSpan ElapsedTime = tmEnd - tmStart;
                log.MessageCtx(LOG_CTX, "Time Elapsed: {0}", ElapsedTime.TotalSeconds);
            }
            catch (Exception ex)
            {
                // Waits for running workers so no thread still writes files after a failure is
                // reported.
                if (Multithreaded)
                {
                    foreach (Thread t in ActiveThreads)
                    {
                        t.Join();
                    }
                }
                log.ToolExceptionCtx(LOG_CTX, ex, "Unhandled exception during cutsceneconcat process");
                return -1;
            }
            
            return 0;
        }

        /// <summary>
        /// Runs animconcat on the run specified and then moves that run to the output directory specified.
        /// </summary>
        private bool ProcessRun(AnimRun arRun, string strOutputFolder)
        {
            // Log the run
            LogRunOperations(arRun);

            // First resolve the initial animation
            if (arRun.Operations.Count == 1)
            {
                // A single section means there is nothing to join, so the source file is copied as
                // it is.
                string strAnimFile = (string)arRun.Operations[0];

                // Copy the initial file to the output location
                if (arRun.AnimName.Contains("_face"))
                {
                    if (!CopyFile(strAnimFile, Path.Combine(strOutputFolder, "faces", arRun.AnimName))) { return false; }
                }
                else
                {
                    if (!CopyFile(strAnimFile, Path.Combine(strOutputFolder, arRun.AnimName))) { return false; }
                }
            }
            else if (arRun.Operations.Count == 2)
            {
                // Create a temp file name
                string strCurrentAnim = CreateInitialAnim((string)arRun.Operations[0], (string)arRun.Operations[1]);

                // An empty name means the tool failed or both entries were paddings. In that case
                // nothing is copied and the run reports false.
                if (strCurrentAnim != string.Empty)
                {
                    // Copy the initial file to the output location and delete the temp
                    if (arRun.AnimName.Contains("_face"))
                    {
                        if (!CopyFile(strCurrentAnim, Path.Combine(strOutputFolder, "faces", arRun.AnimName))) { return false; }
                    }
                    else
                    {
                        if (!CopyFile(strCurrentAnim, Path.Combine(strOutputFolder, arRun.AnimName))) { return false; }
                    }
                    // The joined result sits in the temp folder and is removed once it has been
                    // copied.
                    File.Delete(strCurrentAnim);
                }
                else { return false; }
            }
            else
            {
                // Create a temp file name
                string strCurrentAnim = CreateInitialAnim((string)arRun.Operations[0], (string)arRun.Operations[1]);

                if (strCurrentAnim != string.Empty)
                {

                    // Create all of the dependent anims until we're at the last animation
                    for (int j = 2; j < arRun.Operations.Count; ++j)
                    {
                        // Each step consumes the previous temp anim and yields a new one. For
                        // example, [a, 2.5, b] goes a+leadout 2.5 to t1, then t1+b to t2.
                        strCurrentAnim = AppendOperation(strCurrentAnim, arRun.Operations[j].ToString());

                        // A failed step stops the run here, and the method returns false without
                        // writing output.
                        if (strCurrentAnim == string.Empty) { return false; }
                    }

                    // Copy the initial file to the output location and delete the temp
                    if (arRun.AnimName.Contains("_face"))
                    {
                        if (!CopyFile(strCurrentAnim, Path.Combine(strOutputFolder, "faces", arRun.AnimName))) { return false; }
                    }
                    else
                    {
                        if (!CopyFile(strCurrentAnim, Path.Combine(strOutputFolder, arRun.AnimName))) { return false; }
                    }
                    File.Delete(strCurrentAnim);
                }
                else { return false; }
            }

            return true;
        }

        /// <summary>
        /// Creates the initial anim for a run.
        /// </summary>
        private string CreateInitialAnim(string strOperation1, string strOperation2)
        {
            String tempfilename = GetTempAnimFileName();

            // If first argument is a padded anim, and the second argument is a proper anim then put the leadin there
            if (RunEntryIsPadded(strOperation1) && !RunEntryIsPadded(strOperation2))
            {
                string strAnim = strOperation2;

                string strOutput = string.Empty;

                // The padding value is passed straight as the lead-in length. For example, "3.5"
                // gives -leadin=3.5.
                if (RunProcess(strAnimConcatPath, String.Concat("-anims=", strAnim, " -leadin=", strOperation1, " -overlap=0 -out=", tempfilename, " -absolutemover -superset -output -nopopups"), out strOutput, true))
                {
                    // Input anims are deleted only when they live in the temp folder. Section
                    // source files are never removed.
                    DeleteFileIfTemp(strAnim);
                    return tempfilename;
                }
                else
                {
                    DeleteFileIfTemp(strAnim);
                    return String.Empty;
                }
            }
            // If first argument is a proper anim, and the second argument is a padded anim then put the leadout there
            else if (!RunEntryIsPadded(strOperation1) && RunEntryIsPadded(strOperation2))
            {
                string strAnim = strOperation1;

                string strOutput = string.Empty;

                if (RunProcess(strAnimConcatPath, String.Concat("-anims=", strAnim, " -leadout=", strOperation2, " -overlap=0 -out=", tempfilename, " -absolutemover -superset -output -nopopups"), out strOutput, true))
                {
                    DeleteFileIfTemp(strAnim);
                    return tempfilename;
                }
                else
                {
                    DeleteFileIfTemp(strAnim);
                    return String.Empty;
                }
            }
            // If neither entry is padded
            else if (!RunEntryIsPadded(strOperation1) && !RunEntryIsPadded(strOperation2))
            {
                string strAnim1 = strOperation1;
                string strAnim2 = strOperation2;

                string strOutput = string.Empty;

                if (RunProcess(strAnimConcatPath, String.Concat("-anims=", strAnim1, ",", strAnim2, " -overlap=0 -out=", tempfilename, " -absolutemover -superset -output -nopopups"), out strOutput, true))
                {
                    DeleteFileIfTemp(strAnim1);
                    DeleteFileIfTemp(strAnim2);
                    return tempfilename;
                }
                else
                {
                    DeleteFileIfTemp(strAnim1);
                    DeleteFileIfTemp(strAnim2);
                    return String.Empty;
                }
            }

            // You can't put two paddings together
            return String.Empty;
        }

        /// <summary>
        /// Takes current anim and conctatenates the next operation onto it and returns the new anim.
        /// </summary>
        private string AppendOperation(string strCurrentAnim, string strOperation)
        {
            String tempfilename = GetTempAnimFileName();

            Double dPadding = 0;

            // If the operation is a padding...
            if (RunEntryIsPadded(strOperation, out dPadding))
            {
                string strOutput = string.Empty;

                // dPadding.ToString() uses the current culture, and GetDurationFromCutFile and
                // CompressARun produce these strings the same way.
                if (RunProcess(strAnimConcatPath, string.Concat("-anims=", strCurrentAnim, " -leadout=", dPadding.ToString(), " -overlap=0 -out=", tempfilename, " -absolutemover -superset -output -nopopups"), out strOutput, true))
                {
                    DeleteFileIfTemp(strCurrentAnim);
                    return tempfilename;
                }
                else
                {
                    DeleteFileIfTemp(strCurrentAnim);
                    return string.Empty;
                }
            }
            else
            {
                string strAnim1 = strOperation;

                string strOutput = string.Empty;

                if (RunProcess(strAnimConcatPath, String.Concat("-anims=", strCurrentAnim, ",", strAnim1, " -overlap=0 -out=", tempfilename, " -absolutemover -superset -output -nopopups"), out strOutput, true))
                {
                    DeleteFileIfTemp(strCurrentAnim);
                    DeleteFileIfTemp(strAnim1);
                    return tempfilename;
                }
                else
                {
                    DeleteFileIfTemp(strCurrentAnim);
                    DeleteFileIfTemp(strAnim1);
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Determins if the string is a double.
        /// If it is then it is a padded entry in the run.
        /// </summary>
        private bool RunEntryIsPadded(string strRunEntry)
        {
            Double result = 0;
            return Double.TryParse(strRunEntry, out result);
        }

        /// <summary>
        /// Same test as above, but also returns the padding length. It is 0 when the entry is not
        /// padding.
        /// </summary>
        private bool RunEntryIsPadded(string strRunEntry, out Double dPadding)
        {
            Double result = 0;
            if (Double.TryParse(strRunEntry, out result))
            {
                dPadding = result;
                return true;
            }
            else
            {
                dPadding = 0;
                return false;
            }
        }

        /// <summary>
        /// Loops through the runs and calls CompressARun on each individual run.
        /// </summary>
        private void CompressRuns()
        {
            for (int i = 0; i < lstRuns.Count; ++i)
            {
                AnimRun ar = (AnimRun)lstRuns[i];
                CompressARun(ar);
            }
        }

        /// <summary>
        /// Takes all the padded entries in a run and puts them as one entry.
        /// Leadin/Leadout take variable times and it breaks when you have multiple entries.
        /// Makes sense.
        /// </summary>
        private void CompressARun(AnimRun arRun)
        {
            // First thing is to put together all of the padded entries that are adjacent to eachother
            bool bDone = false;

            while (!bDone)
            {
                bool bFound = false;

                for (int j = 0; j < arRun.Operations.Count; ++j)
                {
                    Double dPadding1 = 0;
                    if (RunEntryIsPadded(arRun.Operations[j].ToString(), out dPadding1) && (j + 1) < arRun.Operations.Count)
                    {
                        Double dPadding2 = 0;
                        if (RunEntryIsPadded(arRun.Operations[j + 1].ToString(), out dPadding2))
                        {
                            arRun.Operations[j] = (dPadding1 + dPadding2).ToString();
                            // After the removal, slot j+1 holds the next entry. The pass goes on
                            // from there, and any merge it misses is caught on the next pass.
                            arRun.Operations.RemoveAt(j + 1);
                            bFound = true;
                        }
                    }
                }

                if (!bFound)
                {
                    bDone = true;
                }
            }
        }

        /// <summary>
        /// Adds an anim to the list if it isn't already there.
        /// </summary>
        private void AddAnimToList(string strAnim)
        {
            FileInfo fiAnim = new FileInfo(strAnim);

            for (int j = 0; j < lstEveryPossibleAnim.Count; ++j)
            {
                if (string.Compare(fiAnim.Name, lstEveryPossibleAnim[j].ToString(), true) == 0)
                {
                    return;
                }
            }

            lstEveryPossibleAnim.Add(fiAnim.Name);
        }

        /// <summary>
        /// Makes sure that the animations in the specified folder all match the animation names in the cut file
        /// </summary>
        private ArrayList ValidateAnimNames(string strCutFile)
        {
            ArrayList lstValidateNames = new ArrayList();

            // read the cut file
            XmlTextReader reader = new XmlTextReader(strCutFile);
            // A null resolver stops the reader from fetching external DTDs or entities.
            reader.XmlResolver = null;

            if (reader.ReadToFollowing("pCutsceneObjects"))
            {
                XmlReader inner = reader.ReadSubtree();

                // ReadToFollowing stays inside the subtree, so only cName elements under
                // pCutsceneObjects are read.
                while (inner.ReadToFollowing("cName"))
                {
                    string strAnimName = inner.ReadInnerXml();

                    int iIndex = strAnimName.IndexOf(":");
                    if (iIndex != -1)
                    {
                        string strConvert = strAnimName.Substring(0, iIndex);
                        lstValidateNames.Add(strConvert);
                    }
                    else
                    {
                        lstValidateNames.Add(strAnimName);
                    }
                }
            }

            return lstValidateNames;
        }

        /// <summary>
        /// Validates single anim name against array passed in
        /// </summary>
        private bool ValidateAnim(ArrayList lstValidAnims, string strAnimName)
        {
            FileInfo fiAnim = new FileInfo(strAnimName);

            foreach (String strValidName in lstValidAnims)
            {
                string strConvert = strValidName.Replace(" ", "_");

                if (string.Compare(strConvert, fiAnim.Name.Replace(fiAnim.Extension, ""), true) == 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Loops through all the entries in the concat and clip entry lists and determines if the
        /// cut files and anim files exist. Logs an error if either of them are not.
        /// </summary>
        private bool ValidateAllFilesExist()
        {
            // Check merges first, then clips
            foreach(AnimConcatEntry entry in lstAnimConcatEntries)
            {
                foreach (string strAnimFile in entry.AnimFiles)
                {
                    if (!File.Exists(strAnimFile))
                    {
                        log.ErrorCtx(LOG_CTX, "Anim file does not exist {0}", strAnimFile);
                        return false;
                    }
                }
            }

            foreach (ClipEntry entry in lstClipEntries)
            {
                foreach (string strAnimFile in entry.ClipFiles)
                {
                    if (!File.Exists(strAnimFile))
                    {
                        log.ErrorCtx(LOG_CTX, "Clip file does not exist {0}", strAnimFile);
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Loops through the list of folders and processes them.
        /// </summary>
        public bool ProcessFolders(string[] folderList)
        {
            for (int i = 0; i < folderList.Length; ++i)
            {
                if (folderList[i].Replace(" ", "") == string.Empty)
                {
                    continue;
                }

                log.MessageCtx(LOG_CTX, "Processing folder: {0}", folderList[i]);
                AnimConcatEntry aceConcat = new AnimConcatEntry();

                if (!Directory.Exists(folderList[i]))
                {
                    // The hint assumes the folder was unpacked from a zip named after its parent
                    // folder.
                    log.ErrorCtx(LOG_CTX, "Folder does not exist {0}. Is the zip {1}.icd.zip valid?", folderList[i], Path.GetFileName(Path.GetDirectoryName(folderList[i])));
                    return false;
                }

                aceConcat.CutFile = folderList[i] + "\\data_stream.cutxml";
                if (!File.Exists(aceConcat.CutFile))
                {
                    log.ErrorCtx(LOG_CTX, "Cutfile does not exist {0}", aceConcat.CutFile);
                    return false;
                }

                // Validate the anim names in the folder
                ArrayList lstValidAnimNames = ValidateAnimNames(aceConcat.CutFile);

                // Validate the anims in the folder
                string[] strFiles = Directory.GetFiles(folderList[i], "*.anim");

                for (int j = 0; j < strFiles.Length; ++j)
                {
                    if (!ValidateAnim(lstValidAnimNames, strFiles[j]))
                    {
                        log.WarningCtx(LOG_CTX, "Found a rogue animation file: {0}", strFiles[j]);
                        // Unlisted anims are skipped with a warning rather than failing the
                        // process.
                        continue;
                    }

                    aceConcat.AddAnim(strFiles[j]);
                    AddAnimToList(strFiles[j]);
                    AddClip(strFiles[j]);
                }

                if (Directory.Exists(folderList[i] + "/faces"))
                {
                    string[] strFaceFiles = Directory.GetFiles(folderList[i] + "/faces", "*.anim");

                    for (int j = 0; j < strFaceFiles.Length; ++j)
                    {
                        aceConcat.AddAnim(strFaceFiles[j]);
                        AddAnimToList(strFaceFiles[j]);
                        AddClip(strFaceFiles[j]);
                    }
                }

                lstAnimConcatEntries.Add(aceConcat);
            }

            return ValidateAllFilesExist();
        }

        /// <summary>
        /// Takes all the AnimConcatEntries in the list (which represent the folders in the cutscene dir) and
        /// creates AnimRuns out of each unique anim in all folders.
        /// </summary>
        private void ProcessIntoRuns()
        {
            for (int j = 0; j < lstEveryPossibleAnim.Count; ++j)
            {
                AnimRun arRun = new AnimRun();

                // Loop through the anim concat entries
                for (int i = 0; i < lstAnimConcatEntries.Count; ++i)
                {
                    bool bFoundAnim = false;

                    AnimConcatEntry aceConcat = (AnimConcatEntry)lstAnimConcatEntries[i];

                    // Loop through the anim files now
                    for (int k = 0; k < aceConcat.AnimFiles.Count; ++k)
                    {
                        FileInfo fiAnim = new FileInfo(aceConcat.AnimFiles[k].ToString());

                        // The match is on the file name only. A face anim and a body anim with the
                        // same name in different folders would land in one run.
                        if (string.Compare(fiAnim.Name, lstEveryPossibleAnim[j].ToString(), true) == 0)
                        {
                            bFoundAnim = true;
                            arRun.Operations.Add(aceConcat.AnimFiles[k].ToString());
                            arRun.AnimName = fiAnim.Name;
                            break;
                        }
                    }

                    // If the animation was not found in this folder, add the appropriate padding from the cut file
                    if (!bFoundAnim)
                    {
                        Double dDuration = 0;

                        if (GetDurationFromCutFile(aceConcat.CutFile, out dDuration))
                        {
                            arRun.Operations.Add(dDuration.ToString());
                        }
                        else
                        {
                            log.ErrorCtx(LOG_CTX, "Unable to retrieve duration from cutfile: {0}", aceConcat.CutFile);
                            // The current run is left half-built and is not added, and the whole
                            // process fails.
                            throw new InvalidDataException("Unable to retrieve duration from cutfile: " + aceConcat.CutFile);
                        }
                    }
                }
                lstRuns.Add(arRun);
            }
        }

        /// <summary>
        /// Looks thtough the list of clips to see if one exists matching the animation in the strAnimFile arugment;
        /// </summary>
        private void AddClip(string strAnimFile)
        {
            for (int i = 0; i < lstClipEntries.Count; ++i)
            {
                ClipEntry ceClip = (ClipEntry)lstClipEntries[i];

                if (string.Compare((Path.GetFileNameWithoutExtension(strAnimFile) + ".clip"), ceClip.ClipName, true) == 0)
                {
                    ceClip.ClipFiles.Add(Path.Combine(Path.GetDirectoryName(strAnimFile), Path.GetFileNameWithoutExtension(strAnimFile) + ".clip"));
                    return;
                }
            }

            ClipEntry ceClipNew = new ClipEntry();

            ceClipNew.ClipName = Path.GetFileNameWithoutExtension(strAnimFile) + ".clip";
            ceClipNew.ClipFiles.Add(Path.Combine(Path.GetDirectoryName(strAnimFile), Path.GetFileNameWithoutExtension(strAnimFile) + ".clip"));

            lstClipEntries.Add(ceClipNew);

        }

        /// <summary>
        /// Processes a clip entry. This makes sure that all exported cutscenes that make up the final cutscene have clips.
        /// </summary>
        private void ProcessClipEntry(ClipEntry ceClip)
        {
            ArrayList aRearrangedClips = new ArrayList();

            for (int i = 0; i < lstAnimConcatEntries.Count; ++i)
            {
                AnimConcatEntry aceConcat = (AnimConcatEntry)lstAnimConcatEntries[i];

                FileInfo ficCut = new FileInfo(aceConcat.CutFile);

                bool bFoundClip = false;

                // Loop through the anim files now
                for (int k = 0; k < ceClip.ClipFiles.Count; ++k)
                {
                    string strClipFile = (string)ceClip.ClipFiles[k];

                    // The clip must sit directly under the section folder, so the path is tested
                    // with either separator after the folder name.
                    if (strClipFile.Contains(ficCut.DirectoryName + Path.DirectorySeparatorChar) || strClipFile.Contains(ficCut.DirectoryName + Path.AltDirectorySeparatorChar))
                    {
                        aRearrangedClips.Add(ceClip.ClipFiles[k]);
                        bFoundClip = true;
                        break;
                    }
                }

                // If the anim was not found in this folder, use the total duration from the cut file
                if (!bFoundClip)
                {
                    Double dDuration = 0;

                    if (GetDurationFromCutFile(aceConcat.CutFile, out dDuration))
                    {
                        aRearrangedClips.Add(dDuration.ToString());
                    }
                    else
                    {
                        // When the duration cannot be read, no entry is added for this section,
                        // and the list ends up shorter than the section count.
                        log.ErrorCtx(LOG_CTX, "Unable to retrieve duration from cutfile: {0}", aceConcat.CutFile);
                    }
                }
            }

            ceClip.ClipFiles = aRearrangedClips;
        }

        /// <summary>
        /// Actually runs the clipconcat for a specific ClipEntry
        /// </summary>
        private int ConcatClip(ClipEntry ceClip, string strOutputFolder)
        {
            // This changes ceClip.ClipFiles in place. Each entry is handled by only one thread, so
            // no lock is needed.
            ProcessClipEntry(ceClip);

            String args = "-clips=";

            ArrayList aTempClips = new ArrayList();

            for (int j = 0; j < ceClip.ClipFiles.Count; ++j)
            {
                string strClipFile = (string)ceClip.ClipFiles[j];
                aTempClips.Add(strClipFile);
                args += strClipFile;

                // The list is comma-separated, with no trailing comma.
                if (j != ceClip.ClipFiles.Count - 1)
                {
                    args += ",";
                }
            }
		
            if (ceClip.ClipName.Contains("_face"))
            {
                args += " -out=" + Path.Combine(strOutputFolder, "faces", ceClip.ClipName) + " -output -nopopups";
            }
            else
            {
                args += " -out=" + Path.Combine(strOutputFolder, ceClip.ClipName) + " -output -nopopups";
            }

            string strOutput = string.Empty;
		
            log.MessageCtx(LOG_CTX, "Concatting clips for: {0}", ceClip.ClipName);
            if (!RunProcess(strClipConcatPath, args, out strOutput, true))
            {	
                for (int i = 0; i < aTempClips.Count; ++i)
                {
                    DeleteFileIfTemp((string)aTempClips[i]);
                }
                return -1;
            }

            for (int i = 0; i < aTempClips.Count; ++i)
            {
                DeleteFileIfTemp((string)aTempClips[i]);
            }
            return 0;
        }

        /// <summary>
        /// Loops through all the clip entries and concats the clip files.
        /// </summary>
        private int ConcatClips(string strOutputFolder)
        {
            for (int i = 0; i < lstClipEntries.Count; ++i)
            {
                ClipEntry ceClip = (ClipEntry)lstClipEntries[i];
                if (ConcatClip(ceClip, strOutputFolder) == -1) { return -1; }
            }

            return 0;
        }

        /// <summary>
        /// Takes all the CutFiles from the folders and creates a single CSV file from them and passes to cutconcat.
        /// </summary>
        private int ConcatCutXML(string[] folderList, string strOutputFolder, string strAudio, Int32 iSectionMethod, Int32 iSectionDuration)
        {
            string strListLocation = Path.GetTempFileName();
            TextWriter cutfileList = new StreamWriter(strListLocation);

            for (int i = 0; i < folderList.Length; ++i)
            {
                if (folderList[i].Replace(" ", "") == string.Empty) { continue; }
                cutfileList.WriteLine(folderList[i] + "\\data_stream.cutxml");
            }

            cutfileList.Close();

            // Paths are not quoted, so a path containing spaces would split into separate
            // arguments.
            String args = "-cutlistFile=" + strListLocation + " -outputDir=" + strOutputFolder + " -audioFile=" + strAudio + " -output -hidealloc -external -nopopups" + " -sectionMethod=" + iSectionMethod.ToString() + " -sectionDuration=" + iSectionDuration.ToString();

            string strOutput = string.Empty;

            if (!RunProcess(strCutXMLConcatPath, args, out strOutput, true))
            {
                File.Delete(strListLocation);
                return -1;
            }

            File.Delete(strListLocation);

            // Make sure there is not an existing file
            if (File.Exists(strOutputFolder + "data_stream.cutxml"))
            {
                // See if it's read only
                if ((File.GetAttributes(strOutputFolder + "data_stream.cutxml") & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                {
                    // A read-only data_stream.cutxml blocks the replacement and fails the step
                    // without logging.
                    return -1;
                }

                File.Delete(strOutputFolder + "data_stream.cutxml");
            }

            // Copy from whatever the file is (depends on the number of sections, multi section == data_0.cutxml)
            File.Copy(strOutputFolder + "data.cutxml", strOutputFolder + "data_stream.cutxml");

            if (Directory.Exists(strOutputFolder))
            {
                // Every other .cutxml the tool left behind is deleted, so only data and
                // data_stream remain.
                string[] strAnimRogues = Directory.GetFiles(strOutputFolder, "*.cutxml");
                for (int i = 0; i < strAnimRogues.Length; ++i)
                {
                    if (Path.GetFileNameWithoutExtension(strAnimRogues[i]) != "data" && Path.GetFileNameWithoutExtension(strAnimRogues[i]) != "data_stream")
                    {
                        File.Delete(strAnimRogues[i]);
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Gets a temporary anim file name.
        /// </summary>
        private string GetTempAnimFileName()
        {
            // The number below is appended to the prefix. The resulting name is the prefix
            // followed by the zero-padded counter, such as cutsceneconcat1234_00007.anim.
            string tempName = TempFileNamePrefix;
            // The lock guarantees that concurrent runs get distinct numbers.
            lock (m_FileIdentifierLock)
            {
                tempName = TempFileNamePrefix + UniqueFileIdentifier.ToString("D5");
            }
            return Path.GetTempPath() + Path.GetFileNameWithoutExtension(tempName) + ".anim";
        }

        /// <summary>
        /// Gets a temporary clip file name.
        /// </summary>
        private string GetTempClipFileName()
        {
            string tempName = TempFileNamePrefix;
            lock (m_FileIdentifierLock)
            {
                tempName = TempFileNamePrefix + UniqueFileIdentifier.ToString("D5");
            }
            return Path.GetTempPath() + Path.GetFileNameWithoutExtension(tempName) + ".clip";
        }

        /// <summary>
        /// Deletes all temporary anim files created our process.
        /// </summary>
        private void DeleteAllTempFiles()
        {
            // Cleanup is best-effort. Locked or missing files are ignored so a new run can still
            // start.
            try
            {
                // This only matches names that begin with the prefix, which the two temp-name
                // methods put on every name they make.
                string[] strFiles = Directory.GetFiles(Path.GetTempPath(), TempFileNamePrefix + "*.*");
                for (int i = 0; i < strFiles.Length; ++i)
                {
                    try
                    {
                        File.SetAttributes(strFiles[i], System.IO.FileAttributes.Normal);
                        File.Delete(strFiles[i]);
                    }
                    catch (Exception) { }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Retrieves the fTotalDuration attribute out of a cut file.
        /// </summary>
        private bool GetDurationFromCutFile(string strCutFile, out Double fDuration)
        {
            string strLine = string.Empty;

            StreamReader srrFileReader = new StreamReader(strCutFile);

            while ((strLine = srrFileReader.ReadLine()) != null)
            {
                if (strLine.Contains("fTotalDuration"))
                {
                    int iFirstQuote = strLine.IndexOf("\"");
                    int iSecondQuote = strLine.IndexOf("\"", iFirstQuote + 1);
                    string strTime = strLine.Substring(iFirstQuote + 1, iSecondQuote - iFirstQuote - 1);


                    Double result = 0;
                    if (Double.TryParse(strTime, out result))
                    {
                        // The value passes through float, so it keeps only single precision. For
                        // example, 0.1 becomes 0.100000001490116.
                        fDuration = (float)result;
                        return true;
                    }
                }
            }

            fDuration = 0.0;
            return false;
        }

        /// <summary>
        /// Copies the file specified in strLocation1 to the location in strLocation2 (overwrites whatever is there).
        /// </summary>
        private bool CopyFile(string strLocation1, string strLocation2)
        {
            
            // Make sure the directory exists
            FileInfo fiLocation = new FileInfo(strLocation2);
            if (!Directory.Exists(fiLocation.DirectoryName))
            {
                Directory.CreateDirectory(fiLocation.DirectoryName);
            }

            strLocation2.Replace("\"", "");

            // Make sure there is not an existing file
            if (File.Exists(strLocation2))
            {
                // See if it's read only
                if ((File.GetAttributes(strLocation2) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                {
                    log.ErrorCtx(LOG_CTX, "File is read-only {0}", strLocation2);
                    return false;
                }

                File.Delete(strLocation2);
                File.Copy(strLocation1, strLocation2);
            }
            else
            {
                File.Copy(strLocation1, strLocation2);
            }
            return true;
        }

        /// <summary>
        /// Will delete a file if it's a temporary file created by this process.
        /// </summary>
        private void DeleteFileIfTemp(string strFile)
        {
            if (strFile.Contains(Path.GetTempPath()))
            {
                while (File.Exists(strFile))
                {
                    try
                    {
                        File.Delete(strFile);
                    }
                    catch (Exception) { }
                }
            }
        }

        /// <summary>
        /// Runs the windows process and returns the output as both a return value and an output string.
        /// The bWaitForExit boolean will close the process after it's done processing.
        /// </summary>
        private bool RunProcess(string strExe, string strArguments, out string strOutput, bool bWaitForExit)
        {
            try
            {
                ProcessStartInfo psInfo = new ProcessStartInfo();
                psInfo.FileName = strExe;
                psInfo.Arguments = strArguments;

                // Hide the exe's window.  This window will still exist, it just won't be shown
                psInfo.CreateNoWindow = true;
                psInfo.UseShellExecute = false;
                psInfo.RedirectStandardOutput = true;

                // Launch the process
                Process pBatch = new Process();
                pBatch.StartInfo = psInfo;
                pBatch.Start();
                log.MessageCtx(LOG_CTX, "{0} {1}", strExe, strArguments);

                strOutput = string.Empty;

                if (bWaitForExit)
                {
                    // Output is drained before WaitForExit. If the pipe buffer fills while nothing
                    // reads it, the tool blocks and the wait never ends.
                    strOutput = pBatch.StandardOutput.ReadToEnd();

                    pBatch.WaitForExit();

                    if (pBatch.ExitCode != 0)
                    {
                        log.ToolErrorCtx(LOG_CTX, "{0} failed: {1}", strExe, strOutput);
                        return false;
                    }
                }
            }
            catch (Win32Exception e)
            {
                log.ToolExceptionCtx(LOG_CTX, e, "Unhandled exception during animconcat process");
                strOutput = string.Empty;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Logs all operations in a run
        /// </summary>
        private void LogRunOperations(AnimRun arRun)
        {
            for (int j = 0; j < arRun.Operations.Count; ++j)
            {
                log.MessageCtx(LOG_CTX, "{0}", arRun.Operations[j].ToString());
            }
        }
    }
}
