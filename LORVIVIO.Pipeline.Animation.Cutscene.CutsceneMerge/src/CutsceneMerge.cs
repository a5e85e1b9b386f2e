/*
 * Merges several cutscene scene folders into one output folder. Process first copies every .anim,
 * .clip and .lightxml file from each input folder tree into the output, keeping the relative
 * subfolder layout. It then checks that each folder's data.cutpart lists the same shot names as
 * the first folder's. Finally it runs an external merge executable once per cut file: data.cutxml,
 * data_stream.cutxml, and for each shot its own cutxml and its stream file. Each merge writes a
 * temporary list of the matching input paths and passes that list to the tool. Process returns 1
 * on a shot mismatch, -1 on a failed merge and 0 on success.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.ComponentModel;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Base.Logging;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Base.Extensions;

namespace LORVIVIO.Pipeline.Animation.Cutscene.CutsceneMerge
{
    class CutsceneMerge
    {
        #region Constants
        /// <summary>
        /// Context tag passed with every log message from this class.
        /// </summary>
        private static readonly String LOG_CTX = "Cutscene Merge";
        #endregion
        /// <summary>
        /// Path of the external merge executable, set once by the constructor and used by every
        /// MergeCutFiles call.
        /// </summary>
        string strCutXMLMergePath = String.Empty;

        private string OutputFolder;

        private IUniversalLog log;

        /// <summary>
        /// Contains all information to generate cutfile
        /// </summary>
        /// <param name="mergeExe"></param>
        /// <param name="l"></param>
        public CutsceneMerge(string mergeExe, IUniversalLog universalLog)
        {
            strCutXMLMergePath = mergeExe;
            log = universalLog;
        }

        /// <summary>
        /// Export method
        /// </summary>
        /// <returns></returns>
        public int Process(string[] folderList, string strOutputFolder)
        {
            // Copying runs before validation, so a later failure leaves copied files behind;
            // Program deletes the whole output folder on any nonzero result.
            foreach (String s in folderList)
            {
                CopyFiles(s, strOutputFolder, "", "*.anim");
                CopyFiles(s, strOutputFolder, "", "*.clip");
                CopyFiles(s, strOutputFolder, "", "*.lightxml");
            }

            // An empty folder list throws here when the first element is read, and the caller's
            // exception handler reports it.
            if (!ValidateShots(folderList))
            {
                return 1;
            }
            
            // Shot names come from the first folder, which ValidateShots has just matched against
            // the others; the names are lowercased.
            string[] shotnames = ParseCutPartFile(Path.Combine(folderList[0], "data.cutpart"));

            if (!MergeCutFiles(folderList, strOutputFolder, "", "data.cutxml"))
            {
                return -1;
            }

            // The scene's stream cut file, which the later steps (sectioning) read, is merged too.
            if (!MergeCutFiles(folderList, strOutputFolder, "", "data_stream.cutxml"))
            {
                return -1;
            }

            // A shot's cutxml sits at the folder root, while its stream file sits in a subfolder
            // named after the shot. For example, shot "intro" merges "intro.cutxml" and
            // "intro/data_stream.cutxml".
            foreach (String s in shotnames)
            {
                if (!MergeCutFiles(folderList, strOutputFolder, "", String.Format("{0}.cutxml", s)))
                {
                    return -1;
                }

                if (!MergeCutFiles(folderList, strOutputFolder, s, "data_stream.cutxml"))
                {
                    return -1;
                }
            }

            return 0;
        }

        /// <summary>
        /// Reads each part name, strips its directory and extension, and lowercases it. For
        /// example, "Shots\Shot_01.cutxml" becomes "shot_01". Load and XPath errors propagate to
        /// the caller.
        /// </summary>
        public string[] ParseCutPartFile(string filename)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(filename);

            XmlNodeList nodes = doc.SelectNodes("/RexRageCutscenePartFile/parts/Item/name");
            List<string> names = new List<string>();
            foreach (XmlNode node in nodes)
            {
                names.Add(Path.GetFileNameWithoutExtension(node.InnerText).ToLower());
            }

            return names.ToArray();
        }

        private bool MergeCutFiles(string[] folderList, string outputDir, string sub, string file)
        {
            // The list file holds one input path per line, in folder-list order.
            string listFile = Path.GetTempFileName();
            TextWriter tw = new StreamWriter(listFile);
            foreach (String s in folderList)
            {
                tw.WriteLine(Path.Combine(s, sub, file));
            }
            tw.Close();

            string strOutput = string.Empty;
            // Path.Combine skips an empty sub, so root-level files map to outputDir\file. The
            // result is true only when the tool exits with code zero.
            return RunProcess(strCutXMLMergePath, string.Format("-cutlistFile \"{0}\" -outputFile \"{1}\" -nopopups", listFile, Path.Combine(outputDir, sub, file)), out strOutput, true);
        }

        /// <summary>
        /// Sorting makes shot order irrelevant, but names and counts must match exactly. {b,a}
        /// against {a,b} passes; {a,b} against {a,c} fails, even though the message mentions
        /// amount.
        /// </summary>
        private bool ValidateShots(string[] folderList)
        {
            string[] refShots = ParseCutPartFile(Path.Combine(folderList[0], "data.cutpart"));
            Array.Sort(refShots);
            for (int i = 1; i < folderList.Length; i++)
            {
                string[] shots = ParseCutPartFile(Path.Combine(folderList[i], "data.cutpart"));
                Array.Sort(shots);
                if (!refShots.SequenceEqual(shots))
                {
                    log.ErrorCtx(LOG_CTX, "Merge scenes do not have identical amount of shots.");
                    return false;
                }
            }

            return true;
        }

        private bool ValidateAmountOfDirs(string[] folderList)
        {
            int count = -1;
            foreach (String s in folderList)
            {
                int total = Directory.GetDirectories(s, "*.*", SearchOption.AllDirectories).Length;
                if ((count != -1) && (count != total))
                {
                    log.ErrorCtx(LOG_CTX, "Merged scenes differ in folder structure.");
                    return false;
                }
                count = total;
            }

            return true;
        }

        /// <summary>
        /// Recursively mirrors a folder tree, copying only files that match the pattern. For
        /// example, parent/x/y/a.anim lands at output/x/y/a.anim. At the top call sub is empty, so
        /// files go straight into output, which must already exist.
        /// </summary>
        public void CopyFiles(String parent, String output, String sub, String pattern)
        {
            String dest = output;
            if (sub != "")
            {
                dest = Path.Combine(output, sub);
                if (!Directory.Exists(dest))
                {
                    Directory.CreateDirectory(dest);
                }
            }

            // GetFiles with a pattern searches only this level; the recursion below covers deeper
            // folders.
            string[] files = Directory.GetFiles(parent, pattern);
            foreach (String file in files)
            {
                // Overwrite is on, so when several input folders hold a file at the same relative
                // path, the last folder in the list wins.
                File.Copy(file, Path.Combine(dest, Path.GetFileName(file)), true);
            }

            string[] subDirs = Directory.GetDirectories(parent);
            foreach (String subDir in subDirs)
            {
                // Each subfolder's name becomes the next sub, so its destination folder is created
                // even if it contains no matching files.
                CopyFiles(subDir, dest, Path.GetFileName(subDir), pattern);
            }
        }
        
        /// <summary>
        /// This function creates a process from the input on the commandline and returns <param name="bool">true</param> for success
        /// or <param name="bool">false</param> for failure.
        /// It will also output all of the console output to a string via reference.
        /// Made for internal use in this tool.
        /// </summary>
        private bool RunProcess(string strExe, string strArguments, out string strOutput, bool bWaitForExit)
        {
            try
            {
                Process procToolProcess = new Process();
                procToolProcess.StartInfo.FileName = strExe;
                procToolProcess.StartInfo.Arguments = strArguments;
                procToolProcess.StartInfo.CreateNoWindow = true;

                procToolProcess.StartInfo.UseShellExecute = false;
                procToolProcess.StartInfo.RedirectStandardOutput = true;
                procToolProcess.Start();
                log.MessageCtx(LOG_CTX, "{0} {1}", strExe, strArguments);
                strOutput = string.Empty;
                if (bWaitForExit == true)
                {
                    // The output pipe is drained before WaitForExit so a tool that fills the pipe
                    // buffer cannot block forever.
                    strOutput = procToolProcess.StandardOutput.ReadToEnd();
                    procToolProcess.WaitForExit();
                
                    if (procToolProcess.ExitCode != 0)
                    {
                        log.ErrorCtx(LOG_CTX, "{0} failed: {1}", strExe, strOutput);
                        return false;
                    }
                }
                // Without waiting, success is reported as soon as the process starts, and its exit
                // code is never checked.
                return true;
            }
            catch (Win32Exception e)
            {
                // Only Win32Exception, such as the executable not being found, is caught here;
                // other exceptions propagate to the caller.
                log.ToolExceptionCtx(LOG_CTX, e, "Unhandled exception during animconcat process");
            }

            strOutput = string.Empty;
            return false;
        }
    }
}
