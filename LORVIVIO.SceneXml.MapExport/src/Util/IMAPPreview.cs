using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging;
using LORVIVIO.ManagedRage;
using LORVIVIO.Pipeline.Content;
using LORVIVIO.Pipeline.Core;
using Directory = System.IO.Directory;
using File = System.IO.File;
using Process = System.Diagnostics.Process;

namespace LORVIVIO.SceneXml.MapExport.Util
{
    /// <summary>
    /// After the groundwork for reworking the IMAPs has been done in the new map pipeline,
    /// we still do a minimal amount of IMAP ruby code is still required. This static class
    /// performs the final step of IMAP generation for previewing on xbone and orbis.
    /// 
    /// It writes out empty placeholder imap files, using some knowledge of how many required
    /// imaps a particular exported zip has, and copies the imaps to the appropriate location,
    /// before then calling the ruby code to process them live in tunables.
    /// </summary>
    public static class IMAPPreview
    {
        /// <summary>
        /// For GTA5, empty imaps are created up to the number specified by the zip we're about to create.
        /// The imaps are copied to a directory, and the ruby code is executed to process them live in tunables.
        /// </summary>
        /// <param name="branch">Current branch that we're exporting to.</param>
        /// <param name="workingDirectory">Current working directory where were about to export.</param>
        /// <param name="tree">Content tree we can query for the zip we're going to create.</param>
        /// <param name="scene">Current map section we're exporting</param>
        /// <param name="imapSerialiser">Serialiser used to create the empty imap files.</param>
        /// <param name="executeProcess">Flag indicating whether or not we're actually going to send commands to tunables.</param>
        public static void GenerateIMAPsForPreview_GTA5(IBranch branch, string workingDirectory, IContentTree tree, Scene scene, LORVIVIO.SceneXml.MapExport.Project.GTA5.SceneSerialiserIMAP imapSerialiser, Boolean executeProcess = true)
        {
            // First determine how many imaps were generated in the other container data serialisers.
            String[] generatedImaps = Directory.GetFiles(workingDirectory, "*.imap", SearchOption.TopDirectoryOnly);
            // Counts are substring matches on the file path, so one file counts once per tag it
            // contains. They are the starting indices for the padding loops below.
            Int32 numGeneratedLongImaps = generatedImaps.Where(generatedImap => generatedImap.Contains("_long_")).Count();
            Int32 numGeneratedStreamImaps = generatedImaps.Where(generatedImap => generatedImap.Contains("_strm_")).Count();
            Int32 numGeneratedCriticalImaps = generatedImaps.Where(generatedImap => generatedImap.Contains("_critical_")).Count();

            // Work out what the target zip/imap are based on the scene and tree.
            String targetRPFPathname = GetTargetRPFFilename(branch, tree, scene);

            // Get a list of the imaps names in the zip file in the working directory.
            String[] requiredImaps = GetImapFilenamesFromRPF(targetRPFPathname);
            // Counts per tag in the packed archive set how many files of each kind the preview
            // must have.
            Int32 numRequiredLongImaps = requiredImaps.Where(requiredImap => requiredImap.Contains("_long_")).Count();
            Int32 numRequiredStreamImaps = requiredImaps.Where(requiredImap => requiredImap.Contains("_strm_")).Count();
            Int32 numRequiredCriticalImaps = requiredImaps.Where(requiredImap => requiredImap.Contains("_critical_")).Count();
            // Placeholder names are built from the archive name, so they follow the same scheme as
            // the files already in the archive.
            String rpfBasename = Path.GetFileNameWithoutExtension(targetRPFPathname);

            // Create the required number of empty imaps
            for (int i = numGeneratedLongImaps; i < numRequiredLongImaps; ++i)
            {
                // Name pattern is "{archive}_long_{index}.imap" and must match what the archive
                // holds at that index.
                String emptyImapFilename = String.Format("{0}_long_{1}.imap", rpfBasename, i);
                String emptyImapPathname = Path.Combine(workingDirectory, emptyImapFilename);
                imapSerialiser.WriteEmptyIMAPFile(emptyImapPathname);
            }
            // Same padding for stream files. The index starts after the ones already generated.
            for (int i = numGeneratedStreamImaps; i < numRequiredStreamImaps; ++i)
            {
                String emptyImapFilename = String.Format("{0}_strm_{1}.imap", rpfBasename, i);
                String emptyImapPathname = Path.Combine(workingDirectory, emptyImapFilename);
                imapSerialiser.WriteEmptyIMAPFile(emptyImapPathname);
            }
            // Same padding for critical files.
            for (int i = numGeneratedCriticalImaps; i < numRequiredCriticalImaps; ++i)
            {
                String emptyImapFilename = String.Format("{0}_critical_{1}.imap", rpfBasename, i);
                String emptyImapPathname = Path.Combine(workingDirectory, emptyImapFilename);
                imapSerialiser.WriteEmptyIMAPFile(emptyImapPathname);
            }

            // Copy the imaps to the temp directory to be processed.
            String tempIMAPDir = Path.Combine(branch.Export, "temp", "imap_preview");
            // The folder is removed and rebuilt, so only this export's files are sent. File.Copy
            // below also has no overwrite, so a leftover file with the same name would make it
            // throw.
            if (Directory.Exists(tempIMAPDir) == true)
            {
                Directory.Delete(tempIMAPDir, true);
            }
            Directory.CreateDirectory(tempIMAPDir);

            // Build up a string to pass to ruby containing all the imaps in the temp imap directory.
            StringBuilder sb = new StringBuilder();
            // Enumerates the working directory after padding, so the placeholders just written are
            // copied too.
            foreach (String imapPathname in Directory.EnumerateFiles(workingDirectory, "*.imap", SearchOption.TopDirectoryOnly))
            {
                String copiedPathname = Path.Combine(tempIMAPDir, Path.GetFileName(imapPathname));
                File.Copy(imapPathname, copiedPathname);
                // Each path is quoted so paths with spaces stay one argument. The trailing space
                // only separates entries.
                sb.Append("\"" + copiedPathname + "\"");
                sb.Append(" ");
            }

            // With executeProcess false, the files are still padded and copied but no command is
            // sent. This allows staging without a live target.
            if (executeProcess == true)
            {
                // Prepare to call ruby code to process the imaps live in tunables.
                Process process = new Process();
                // The batch file is run directly, so the %RS_TOOLSROOT% in the constant must be
                // expanded here. UseShellExecute is false, so nothing else expands it.
                process.StartInfo.FileName = Environment.ExpandEnvironmentVariables(RUBY_EXE_PATHNAME);
                String arguments = RUBY_DATA_CONVERT_FILE_PATHNAME + " " + sb.ToString();
                // Expansion covers the script paths inside the constant as well as the file list.
                process.StartInfo.Arguments = Environment.ExpandEnvironmentVariables(arguments);
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.CreateNoWindow = false;
                // Blocks until the script exits. Its exit code is not checked.
                process.Start();
                process.WaitForExit();
            }
        }

        /// <summary>
        /// For GTA5_NG, empty imaps are created up to the number specified by the zip we're about to create.
        /// The imaps are copied to a directory, and the ruby code is executed to process them live in tunables.
        /// </summary>
        /// <param name="branch">Current branch that we're exporting to.</param>
        /// <param name="workingDirectory">Current working directory where were about to export.</param>
        /// <param name="tree">Content tree we can query for the zip we're going to create.</param>
        /// <param name="scene">Current map section we're exporting</param>
        /// <param name="imapSerialiser">Serialiser used to create the empty imap files.</param>
        /// <param name="executeProcess">Flag indicating whether or not we're actually going to send commands to tunables.</param>
        public static void GenerateIMAPsForPreview_GTA5_NG(IBranch branch, string workingDirectory, IContentTree tree, Scene scene, LORVIVIO.SceneXml.MapExport.Project.GTA5_NG.SceneSerialiserIMAP imapSerialiser, Boolean executeProcess = true)
        {
            // First determine how many imaps were generated in the other container data serialisers.
            String[] generatedImaps = Directory.GetFiles(workingDirectory, "*.imap", SearchOption.TopDirectoryOnly);
            // Same as the GTA5 version: per-tag counts of files already generated, used as the
            // start index for padding.
            Int32 numGeneratedLongImaps = generatedImaps.Where(generatedImap => generatedImap.Contains("_long_")).Count();
            Int32 numGeneratedStreamImaps = generatedImaps.Where(generatedImap => generatedImap.Contains("_strm_")).Count();
            Int32 numGeneratedCriticalImaps = generatedImaps.Where(generatedImap => generatedImap.Contains("_critical_")).Count();

            // Work out what the target zip/imap are based on the scene and tree.
            String targetRPFPathname = GetTargetRPFFilename(branch, tree, scene);

            // Get a list of the imaps names in the zip file in the working directory.
            String[] requiredImaps = GetImapFilenamesFromRPF(targetRPFPathname);
            // Required counts per tag, read from the packed archive.
            Int32 numRequiredLongImaps = requiredImaps.Where(requiredImap => requiredImap.Contains("_long_")).Count();
            Int32 numRequiredStreamImaps = requiredImaps.Where(requiredImap => requiredImap.Contains("_strm_")).Count();
            Int32 numRequiredCriticalImaps = requiredImaps.Where(requiredImap => requiredImap.Contains("_critical_")).Count();
            String rpfBasename = Path.GetFileNameWithoutExtension(targetRPFPathname);

            // Create the required number of empty imaps
            for (int i = numGeneratedLongImaps; i < numRequiredLongImaps; ++i)
            {
                String emptyImapFilename = String.Format("{0}_long_{1}.imap", rpfBasename, i);
                String emptyImapPathname = Path.Combine(workingDirectory, emptyImapFilename);
                imapSerialiser.WriteEmptyIMAPFile(emptyImapPathname);
            }
            for (int i = numGeneratedStreamImaps; i < numRequiredStreamImaps; ++i)
            {
                String emptyImapFilename = String.Format("{0}_strm_{1}.imap", rpfBasename, i);
                String emptyImapPathname = Path.Combine(workingDirectory, emptyImapFilename);
                imapSerialiser.WriteEmptyIMAPFile(emptyImapPathname);
            }
            for (int i = numGeneratedCriticalImaps; i < numRequiredCriticalImaps; ++i)
            {
                String emptyImapFilename = String.Format("{0}_critical_{1}.imap", rpfBasename, i);
                String emptyImapPathname = Path.Combine(workingDirectory, emptyImapFilename);
                imapSerialiser.WriteEmptyIMAPFile(emptyImapPathname);
            }

            // Copy the imaps to the temp directory to be processed.
            String tempIMAPDir = Path.Combine(branch.Export, "temp", "imap_preview");
            // Recreated empty so that the copies below start clean and File.Copy cannot hit an
            // existing name.
            if (Directory.Exists(tempIMAPDir) == true)
            {
                Directory.Delete(tempIMAPDir, true);
            }
            Directory.CreateDirectory(tempIMAPDir);

            // Build up a string to pass to ruby containing all the imaps in the temp imap directroy.
            StringBuilder sb = new StringBuilder();
            foreach (String imapPathname in Directory.EnumerateFiles(workingDirectory, "*.imap", SearchOption.TopDirectoryOnly))
            {
                String copiedPathname = Path.Combine(tempIMAPDir, Path.GetFileName(imapPathname));
                File.Copy(imapPathname, copiedPathname);
                // Quoted for paths with spaces. The trailing space only separates entries.
                sb.Append("\"" + copiedPathname + "\"");
                sb.Append(" ");
            }

            if (executeProcess == true)
            {
                // Prepare to call ruby code to process the imaps live in tunables.
                Process process = new Process();
                // Environment variables are expanded by hand because the shell is not used to
                // launch the process.
                process.StartInfo.FileName = Environment.ExpandEnvironmentVariables(RUBY_EXE_PATHNAME);
                String arguments = RUBY_DATA_CONVERT_FILE_PATHNAME + " " + sb.ToString();
                process.StartInfo.Arguments = Environment.ExpandEnvironmentVariables(arguments);
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.CreateNoWindow = false;
                process.Start();
                // Waits for the script to finish before returning. The result is not inspected.
                process.WaitForExit();
            }
        }

        #region Private Static Methods

        /// <summary>
        /// Get the target zip filename based on the scene and content tree.
        /// </summary>
        /// <param name="branch"></param>
        /// <param name="contentTree"></param>
        /// <param name="firstInputScene"></param>
        /// <returns>Filename of zip based on scene, using the default processors for this branch.</returns>
        private static String GetTargetRPFFilename(IBranch branch, IContentTree contentTree, Scene firstInputScene)
        {
            // Builds the processor set and tree helper, then asks for the outputs of the scene's
            // .zip node.
            ProcessorCollection processors = new ProcessorCollection(branch.Project.Config);
            ContentTreeHelper contentTreeHelper = new ContentTreeHelper(contentTree);
            IContentNode outputNode = contentTree.CreateFile(Path.ChangeExtension(firstInputScene.Filename, ".zip"));
            contentTreeHelper.GetAllOutputsFromNode(outputNode);
            return "";
        }

        /// <summary>
        /// Get a list of the imap filenames inside the RPF, as it currently stands, before we pack it.
        /// </summary>
        /// <param name="rpfPathname"></param>
        /// <returns>Array of the imap filenames inside the rpf, or an empty array of none found.</returns>
        private static String[] GetImapFilenamesFromRPF(String rpfPathname)
        {
            Packfile pf = new Packfile();
            // An archive that fails to load gives an empty list. Every required count is then 0,
            // so no placeholders are written.
            if (!pf.Load(rpfPathname))
            {
                return new String[0];
            }
            // Keeps entries whose name ends in "map" and forces the extension to .imap. For
            // example, "x_strm_0.imap" stays "x_strm_0.imap".
            return pf.Entries.Where(entry => entry.Name.EndsWith("map")).Select(entry => Path.ChangeExtension(entry.Name, "imap")).ToArray();
        }

        #endregion

        #region Static Constants

        /// <summary>
        /// Ruby must be launched through other .bat files to get initialised correctly.
        /// This sets up the correct environment.
        /// </summary>
        private static readonly String RUBY_EXE_PATHNAME = @"%RS_TOOLSROOT%\ironlib\prompt.bat";
        
        /// <summary>
        /// Actual ruby script that processes the imaps for preview in tunables.
        /// </summary>
        private static readonly String RUBY_DATA_CONVERT_FILE_PATHNAME = @"%RS_TOOLSROOT%\bin\ironruby\bin\ir.exe %RS_TOOLSROOT%\ironlib\util\data_convert_file.rb --preview";

        #endregion
    }

} // LORVIVIO.SceneXml.MapExport.Util namespace
