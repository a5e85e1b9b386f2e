/*
 * Transcodes every file in InputPath that matches TargetFileType by building an Incredibuild build
 * set and running it through XGE. _ExecuteInternal first builds one MediaTranscodeTaskInput per
 * file; its constructor creates the cache directories, reads the clip length from the shell,
 * splits it into fixed-length parts and writes a concat list. It then fills the "Extract and
 * Compress" task group of BuildSetFile from three XML templates in the order each stage needs:
 * compress tasks read the extract task names stored on each part, and merge tasks join the
 * compress task names. The edited BuildSetFile is saved to the cache and its path is passed to
 * XGE.Start.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Xml.Serialization;
using LORVIVIO.Interop.Incredibuild.XGE;
// Disambiguation
using Directory = System.IO.Directory;

namespace LORVIVIO.TechArt.Automation.Tasks
{
    /// <summary>
    /// A task that transcodes the input files of format TargetFileType found in InputPath to the output path.
    /// 
    /// The workflow involves:
    ///     1) Splitting each input file into parts of SegmentSize seconds by timecode.
    ///     2) Adding an extract and a compress task per input part to the BuildSetFile.
    ///     3) Adding a merge task per input to the BuildSetFile.
    ///     4) Running the BuildSetFile using Incredibuild.
    /// </summary>
    [XmlRoot("LORVIVIO.TechArt.Automation.Tasks.MediaTranscodeTask")]
    public class MediaTranscodeTask : Task
    {
        #region Classes
        /// <summary>
        /// Per-file state: the cache and output paths resolved for that file, its length, and the
        /// part list shared by the extract, compress and merge steps.
        /// </summary>
        private class MediaTranscodeTaskInput
        {
            public String Name { get; private set; }
            
            public String InputFilePath { get; private set; }
                        
            public TimeSpan Duration { get; private set; }

            public List<MediaTranscodeTaskInputPart> PartList { get; private set; }

            public String ExtractCachePath { get; private set; }

            public String CompressCachePath { get; private set; }

            public String MergeCachePath { get; private set; }
            
            public String OutputFilePath { get; private set; }

            public String TargetFileType { get; private set; }

            public MediaTranscodeTaskInput(String InputFilePath, int SegmentSize, 
                String ExtractCachePath, String CompressCachePath, String MergeCachePath,
                String OutputFilePath, String TargetFileType)
            {
                // The upper-cased file name without extension becomes the input_file_name token in
                // every template; for example, "intro.mov" becomes "INTRO".
                this.Name = Path.GetFileNameWithoutExtension(InputFilePath).ToUpper();
                this.InputFilePath = InputFilePath;
                this.OutputFilePath = OutputFilePath;

                this.CompressCachePath = CompressCachePath;
                Directory.CreateDirectory(this.CompressCachePath);

                this.ExtractCachePath = ExtractCachePath;
                Directory.CreateDirectory(this.ExtractCachePath);

                this.MergeCachePath = MergeCachePath;
                Directory.CreateDirectory(this.MergeCachePath);

                this.TargetFileType = TargetFileType;

                // Ensures the directory of OutputFilePath exists before any task writes the
                // result.
                Directory.CreateDirectory(Path.GetDirectoryName(this.OutputFilePath));

                // Get duration of clip using metadata
                Shell32.Shell shell = new Shell32.Shell();
                Shell32.Folder folder = shell.NameSpace(Path.GetDirectoryName(InputFilePath));
                Shell32.FolderItem folderItem = folder.ParseName(Path.GetFileName(InputFilePath));
                String Duration = folder.GetDetailsOf(folderItem, 27); // Magic number that represents 'Length' details as viewed in the Windows Explorer Details view for a video. Verified against results of Windows OS Shell32 v7.

                // Dispose of COM objects
                System.Runtime.InteropServices.Marshal.ReleaseComObject(folder);
                System.Runtime.InteropServices.Marshal.ReleaseComObject(folderItem);

                // TimeSpan.Parse expects text such as "00:02:05" (125 seconds). An empty or
                // differently formatted detail string throws FormatException here and stops the
                // task.
                this.Duration = TimeSpan.Parse(Duration);

                this.PartList = new List<MediaTranscodeTaskInputPart>();
                // The part count is whole seconds divided by SegmentSize, plus one from the
                // inclusive loop. A 125 s clip with SegmentSize 60 gives MaxParts 2 and parts
                // starting at 0, 60 and 120 s. A length of exactly 120 s also gives three parts,
                // the last starting at the end. SegmentSize 0 throws DivideByZeroException.
                int MaxParts = ((int)this.Duration.TotalSeconds) / SegmentSize;
                for (int Index = 0; Index <= MaxParts; ++Index)
                {
                    this.PartList.Add(new MediaTranscodeTaskInputPart(Index, TimeSpan.FromSeconds(SegmentSize * Index)));
                }

                // Create concatList.txt file
                String ConcatListFilePath = Path.Combine(this.MergeCachePath, "concatList.txt");
                StringBuilder ConcatListFileContents = new StringBuilder();
                // Writes one line per part in index order, naming that part's compressed file.
                // With TargetFileType "*.mp4", part 1 is listed as file
                // '<CompressCachePath>\1.mp4'.
                for (int Index = 0; Index <= MaxParts; ++Index)
                {
                    // The extension is TargetFileType with the wildcard removed, and the path is
                    // closed with a quote.
                    ConcatListFileContents.AppendLine("file '" + Path.Combine(this.CompressCachePath, Index.ToString() + TargetFileType.Replace("*", "")) + "'");
                }
                using (System.IO.StreamWriter File = new System.IO.StreamWriter(ConcatListFilePath))
                {
                    File.Write(ConcatListFileContents.ToString());
                }
            }
        }

        /// <summary>
        /// One time segment of an input. The task name fields start null and are filled by
        /// _CreateExtractTasks and then _CreateCompressTasks, which must run in that order.
        /// </summary>
        private class MediaTranscodeTaskInputPart
        {
            public int Index { get; private set; }

            public TimeSpan Start { get; private set; }

            public String ExtractTaskName { get; set; }

            public String CompressTaskName { get; set; }

            public MediaTranscodeTaskInputPart(int Index, TimeSpan Start)
            {
                this.Index = Index;
                this.Start = Start;
            }
        }
        #endregion // Classes

        #region Element Members
        /// <summary>
        /// The path to the directory holding the files to be transcoded.
        /// </summary>
        [XmlElement]
        public String InputPath { get; set; }

        /// <summary>
        /// The path to the output directory.
        /// </summary>
        [XmlElement]
        public String OutputPath { get; set; }

        /// <summary>
        /// Search pattern for input files, such as "*.mp4". With the "*" removed, it also gives the
        /// extension of the output and compressed part files.
        /// </summary>
        [XmlElement]
        public String TargetFileType { get; set; }

        /// <summary>
        /// The size of the segments in seconds.
        /// </summary>
        [XmlElement]
        public int SegmentSize { get; set; }

        /// <summary>
        /// The path to cache extracted files.
        /// </summary>
        [XmlElement]
        public String ExtractCachePath { get; set; }

        /// <summary>
        /// The path to cache compressed files.
        /// </summary>
        [XmlElement]
        public String CompressCachePath { get; set; }
        
        [XmlElement]
        public String MergeCachePath { get; set; }
        
        /// <summary>
        /// Incredibuild build set template. It must contain a TaskGroup whose Name is "Extract and
        /// Compress", and the generated tasks are appended to that group in place before the file
        /// is saved.
        /// </summary>
        [XmlElement]
        public XElement BuildSetFile { get; set; }

        /// <summary>
        /// Template XML turned into one task per part by replacing tokens in its text. The
        /// resulting element must carry a Name attribute, because later stages read it.
        /// </summary>
        [XmlElement]
        public XElement ExtractTaskTemplate { get; set; }

        [XmlElement]
        public XElement CompressTaskTemplate { get; set; }

        [XmlElement]
        public XElement MergeTaskTemplate { get; set; }
        #endregion //  Element Members

        #region Private Members
        /// <summary>
        /// Filled by _CreateInputs and read by each of the three task-building steps.
        /// </summary>
        private List<MediaTranscodeTaskInput> _InputList = new List<MediaTranscodeTaskInput>();

        /// <summary>
        /// Set by _SerializeBuildSetFile and passed to XGE.Start.
        /// </summary>
        private String _BuildSetFilePath;
        #endregion

        #region Private Methods
        private void _CreateInputs()
        {
            _LogMessage("Reading inputs");
            // Directory.GetFiles applies TargetFileType as a search pattern to InputPath only, not
            // to its subdirectories.
            foreach (String FilePath in Directory.GetFiles(InputPath, String.Format(TargetFileType)))
            {
                _LogMessage("Adding input {0}", Path.GetFileName(FilePath));
                String Filename = Path.GetFileNameWithoutExtension(FilePath);
                 Dictionary<String, String> Replacements = new Dictionary<String, String>() { 
                    { "input_file_name", Filename }, 
                    { "cache_path", _CachePath } };
                 // The three cache path settings are templates resolved per file with
                 // input_file_name and cache_path. When a setting uses input_file_name, each input
                 // gets its own directory for that stage.
                 String ExtractCachePath = this.ExtractCachePath.Tokenise(Replacements);
                 String CompressCachePath = this.CompressCachePath.Tokenise(Replacements);
                 String MergeCachePath = this.MergeCachePath.Tokenise(Replacements);
                String TargetOutputFilePath = Path.Combine(OutputPath, Path.GetFileNameWithoutExtension(FilePath) + TargetFileType.Replace("*", ""));
                _InputList.Add(new MediaTranscodeTaskInput(FilePath, SegmentSize, ExtractCachePath, CompressCachePath, MergeCachePath, TargetOutputFilePath, TargetFileType));
            }
        }
        #endregion

        #region MyTask Method Overrides
        /// <summary>
        /// Order matters: inputs must exist before any task is built, and the build set is saved
        /// only after all three stages have been appended.
        /// </summary>
        protected override void _ExecuteInternal()
        {
            _CreateInputs();
            _CreateExtractTasks();
            _CreateCompressTasks();
            _CreateMergeTasks();

            _SerializeBuildSetFile();
            _LogMessage("Waiting for incredibuild to complete.");
            XGE.Start("MediaTranscode", _BuildSetFilePath, @"X:\temp\build.log", false, true, true);
        }
        #endregion

        #region BuildSetFile MyTask Methods
        private void _SerializeBuildSetFile()
        {
            _LogMessage("Serializing the BuildSet file to be passed to Incredibuild.");
            // Write task graph to file
            _BuildSetFilePath = Path.Combine(_CachePath, "build.xml");
            BuildSetFile.Save(_BuildSetFilePath);
        }

        private void _CreateExtractTasks()
        {
            _LogMessage("Adding 'Extract' tasks to the BuildSet file.");
            // First throws InvalidOperationException when no such TaskGroup exists. Every
            // TaskGroup element checked must carry a Name attribute.
            XElement TaskGroup = BuildSetFile.Descendants().Where(element => element.Name == "TaskGroup" && element.Attribute("Name").Value == "Extract and Compress").First();
            foreach (MediaTranscodeTaskInput Input in _InputList)
            {
                foreach (MediaTranscodeTaskInputPart Part in Input.PartList)
                {
                    Dictionary<String, String> Replacements = new Dictionary<String, String>() { 
                        { "input_file_path", Input.InputFilePath}, 
                        { "input_file_name", Input.Name },
                        { "part_number", Part.Index.ToString() },
                        { "part_start_timecode", Part.Start.ToString(@"hh\:mm\:ss") },
                        { "segment_size_timecode", TimeSpan.FromSeconds(SegmentSize).ToString(@"hh\:mm\:ss") },
                        { "extract_cache_path", Input.ExtractCachePath } };
                    // The template is written out as text, its tokens are replaced and the text is
                    // parsed back. A replacement value that is not valid in XML, such as an
                    // unescaped "&" in a path, makes Parse throw.
                    XElement ExtractTask = XElement.Parse(ExtractTaskTemplate.ToString().Tokenise(Replacements));
                    // Stored so the compress task for the same part can reference this extract
                    // task by name.
                    Part.ExtractTaskName = ExtractTask.Attribute("Name").Value;
                    TaskGroup.Add(ExtractTask);
                }
            }
        }

        private void _CreateCompressTasks()
        {
            _LogMessage("Adding 'Compress' tasks to the BuildSet file.");
            XElement TaskGroup = BuildSetFile.Descendants().Where(element => element.Name == "TaskGroup" && element.Attribute("Name").Value == "Extract and Compress").First();
            foreach (MediaTranscodeTaskInput Input in _InputList)
            {
                foreach (MediaTranscodeTaskInputPart Part in Input.PartList)
                {
                    Dictionary<String, String> Replacements = new Dictionary<String, String>() { 
                        { "compress_cache_path", Input.CompressCachePath },
                        { "input_file_name", Input.Name },
                        { "part_number", Part.Index.ToString() },
                        { "extract_cache_path", Input.ExtractCachePath },
                        { "extract_task_name", Part.ExtractTaskName } };
                    // Receives the extract task name and extract cache path of the same part,
                    // tying each compress task to its extract task.
                    XElement CompressTask = XElement.Parse(CompressTaskTemplate.ToString().Tokenise(Replacements));
                    Part.CompressTaskName = CompressTask.Attribute("Name").Value;
                    TaskGroup.Add(CompressTask);
                }
            }
        }

        private void _CreateMergeTasks()
        {
            _LogMessage("Adding 'Merge' tasks to the BuildSet file.");
            XElement TaskGroup = BuildSetFile.Descendants().Where(element => element.Name == "TaskGroup" && element.Attribute("Name").Value == "Extract and Compress").First();
            foreach (MediaTranscodeTaskInput Input in _InputList)
            {
                // Joins the compress task names in part order with ";"; three parts give
                // "name0;name1;name2". Merge tasks go into the same group as the extract and
                // compress tasks.
                String CompressTaskNames = String.Join(";", Input.PartList.Select(part => part.CompressTaskName));
                Dictionary<String, String> Replacements = new Dictionary<String, String>() { 
                    { "input_file_name", Input.Name },
                    { "output_file_path", Input.OutputFilePath },
                    { "compress_task_name_list", CompressTaskNames },
                    { "cache_path", Input.MergeCachePath } };
                XElement MergeTask = XElement.Parse(MergeTaskTemplate.ToString().Tokenise(Replacements));
                TaskGroup.Add(MergeTask);
            }
        }
        #endregion
    }
}
