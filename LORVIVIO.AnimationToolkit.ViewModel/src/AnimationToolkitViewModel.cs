using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using LORVIVIO.Base.Collections;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Configuration;
using LORVIVIO.Editor;
using LORVIVIO.Pipeline.Services.Platform;
using Zip = LORVIVIO.Pipeline.Services.Zip;

namespace LORVIVIO.AnimationToolkit.ViewModel
{
    /// <summary>
    /// One loaded item: an export zip, a source folder, a clip file or a cutscene named by a
    /// concat list; only selected items are packed.
    /// </summary>
    public class AnimationToolkitItem : NotifyPropertyChangedBase
    {
        private bool _isSelected = true;

        public String Path { get; private set; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { SetProperty(ref _isSelected, value); }
        }

        public AnimationToolkitItem(String path)
        {
            this.Path = path;
        }
    }

    /// <summary>
    /// The animation toolkit: the loaded items, the presets that save and restore them, and the
    /// zips, RPFs and lists built from the selected items into OutputFolder.
    /// </summary>
    public class AnimationToolkitViewModel : NotifyPropertyChangedBase
    {
        #region Enumerations
        /// <summary>
        /// The item tabs: export zips, clips and cutscenes on Main; source folders on Import.
        /// </summary>
        public enum Tabs
        {
            Main,
            Import
        }

        /// <summary>
        /// The mode tabs: building from loaded exports, or from presets and concat lists.
        /// </summary>
        public enum ModeTabs
        {
            Export,
            Preset
        }
        #endregion // Enumerations

        #region Constants
        private const String LOG_CTX = "Animation Toolkit";
        private const String PRESET_ROOT = "AnimationToolkitPreset";
        private const String PRESET_ITEM = "Item";
        private const String INGAME_NAME = "ingame";
        private const String CUTSCENE_NAME = "cutscene";
        private const String CLIP_EXTENSION = ".clip";
        #endregion // Constants

        #region Fields
        private int _selectedTabIndex;
        private int _selectedModeTabIndex;
        private String _outputFolder;
        private String _previewText;
        private IBranch _branch;
        #endregion // Fields

        #region Properties
        public ObservableCollection<AnimationToolkitItem> Items { get; private set; }

        public int SelectedTabIndex
        {
            get { return _selectedTabIndex; }
            set { SetProperty(ref _selectedTabIndex, value); }
        }

        public int SelectedModeTabIndex
        {
            get { return _selectedModeTabIndex; }
            set { SetProperty(ref _selectedModeTabIndex, value); }
        }

        /// <summary>
        /// Folder the built files are written to (the tools temporary folder by default).
        /// </summary>
        public String OutputFolder
        {
            get { return _outputFolder ?? Path.Combine(this.Branch.Project.Config.ToolsTempDirectory, "animtoolkit"); }
            set { SetProperty(ref _outputFolder, value); }
        }

        /// <summary>
        /// The files the last preview would pack, one a line.
        /// </summary>
        public String PreviewText
        {
            get { return _previewText; }
            private set { SetProperty(ref _previewText, value); }
        }

        /// <summary>
        /// The branch whose folders the dialogs start in (the tools configuration's default).
        /// </summary>
        public IBranch Branch
        {
            get { return _branch ?? (_branch = ConfigFactory.CreateConfig(this.Log).Project.DefaultBranch); }
            set { _branch = value; }
        }

        public IUniversalLog Log { get; private set; }
        #endregion // Properties

        #region Constructor
        public AnimationToolkitViewModel()
        {
            this.Items = new ObservableCollection<AnimationToolkitItem>();
            this.Log = LogFactory.CreateUniversalLog("AnimationToolkit");
        }
        #endregion // Constructor

        #region Initial Paths
        public String GetInitialExportPath()
        {
            return Path.Combine(this.Branch.Export, "anim");
        }

        public String GetInitialSourcePath()
        {
            return Path.Combine(this.Branch.Art, "anim");
        }

        public String GetInitialConcatListPath()
        {
            return Path.Combine(this.Branch.Assets, "cuts", "!!Cutlists");
        }
        #endregion // Initial Paths

        #region Loading
        /// <summary>
        /// Loads the export zips in the given folders.
        /// </summary>
        public void Open(String[] folders, bool append)
        {
            Load(folders.Where(Directory.Exists).SelectMany(f => Directory.GetFiles(f, "*.zip")), append);
        }

        /// <summary>
        /// Loads the given source folders.
        /// </summary>
        public void OpenRPFFolder(String[] folders, bool append)
        {
            Load(folders.Where(Directory.Exists), append);
        }

        /// <summary>
        /// Loads the clip files under the given folders, replacing the items.
        /// </summary>
        public void OpenClipFiles(String[] folders)
        {
            Load(folders.Where(Directory.Exists).SelectMany(f => Directory.GetFiles(f, "*" + CLIP_EXTENSION, SearchOption.AllDirectories)), false);
        }

        /// <summary>
        /// Loads the cutscenes a concat list names, one a line (blank lines and lines starting
        /// with '#' skipped).
        /// </summary>
        public void OpenConcatListFile(String filename, bool append)
        {
            Load(File.ReadAllLines(filename).Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")), append);
        }

        /// <summary>
        /// Restores the items and their selection from a preset file.
        /// </summary>
        public void LoadPreset(String filename)
        {
            XDocument doc = XDocument.Load(filename);
            this.Items.Clear();
            foreach (XElement item in doc.Root.Elements(PRESET_ITEM))
                this.Items.Add(new AnimationToolkitItem((String)item.Attribute("path")) { IsSelected = (bool?)item.Attribute("selected") ?? true });
        }

        /// <summary>
        /// Saves the items and their selection to a preset file.
        /// </summary>
        public void SavePreset(String filename)
        {
            new XDocument(new XElement(PRESET_ROOT, this.Items.Select(i =>
                new XElement(PRESET_ITEM, new XAttribute("path", i.Path), new XAttribute("selected", i.IsSelected))))).Save(filename);
        }

        public void SelectItems(bool selected)
        {
            foreach (AnimationToolkitItem item in this.Items)
                item.IsSelected = selected;
        }
        #endregion // Loading

        #region Commands
        public void PreviewIngameZip(Object parameter) { Preview(false); }
        public void CreateIngameZip(Object parameter) { CreateZip(OutputFile(parameter, INGAME_NAME, ".zip"), false); }
        public void CreateIngameRPF(Object parameter) { CreateRpf(OutputFile(parameter, INGAME_NAME, ".rpf"), false); }
        public void PreviewIngameClipZip(Object parameter) { Preview(true); }
        public void CreateIngameClipZip(Object parameter) { CreateZip(OutputFile(parameter, INGAME_NAME + "_clips", ".zip"), true); }
        public void CreateIngameClipRPF(Object parameter) { CreateRpf(OutputFile(parameter, INGAME_NAME + "_clips", ".rpf"), true); }

        /// <summary>
        /// Writes the selected clip files into the ingame clip zip, replacing entries of the same
        /// name and keeping the others.
        /// </summary>
        public void ApplyIngameClipChange(Object parameter)
        {
            String zip = OutputFile(parameter, INGAME_NAME + "_clips", ".zip");
            Directory.CreateDirectory(Path.GetDirectoryName(zip));
            Zip.Patch(this.Branch, zip, SelectedFiles(true).Select(f => new Pair<String, String>(f, Path.GetFileName(f))));
        }

        /// <summary>
        /// Writes the items, one "path,selected" line each, to a CSV file.
        /// </summary>
        public void SaveCSV(Object parameter)
        {
            String csv = OutputFile(parameter, INGAME_NAME, ".csv");
            Directory.CreateDirectory(Path.GetDirectoryName(csv));
            StringBuilder text = new StringBuilder("Path,Selected" + Environment.NewLine);
            foreach (AnimationToolkitItem item in this.Items)
                text.AppendLine(String.Format("\"{0}\",{1}", item.Path.Replace("\"", "\"\""), item.IsSelected));
            File.WriteAllText(csv, text.ToString());
        }

        public void PreviewCutsceneZip(Object parameter) { Preview(false); }
        public void CreateCutsceneZip(Object parameter) { CreateZip(OutputFile(parameter, CUTSCENE_NAME, ".zip"), false); }

        /// <summary>
        /// Builds the cutscene zip into the branch's build folder.
        /// </summary>
        public void CreateBuildCutsceneZip(Object parameter)
        {
            CreateZip(Path.Combine(this.Branch.Build, "anim", (parameter as String) ?? CUTSCENE_NAME + ".zip"), false);
        }

        public void CreateCutsceneRPF(Object parameter) { CreateRpf(OutputFile(parameter, CUTSCENE_NAME, ".rpf"), false); }
        #endregion // Commands

        #region Private Methods
        private void Load(IEnumerable<String> paths, bool append)
        {
            if (!append)
                this.Items.Clear();
            foreach (String path in paths)
            {
                if (!this.Items.Any(i => String.Equals(i.Path, path, StringComparison.OrdinalIgnoreCase)))
                    this.Items.Add(new AnimationToolkitItem(path));
            }
        }

        /// <summary>
        /// A string parameter names the output file; otherwise name and extension under
        /// OutputFolder.
        /// </summary>
        private String OutputFile(Object parameter, String name, String extension)
        {
            String file = parameter as String;
            return String.IsNullOrEmpty(file) ? Path.Combine(this.OutputFolder, name + extension) : file;
        }

        /// <summary>
        /// The files of the selected items: a folder's files, a zip's entries are the zip
        /// itself, any other existing file as it is.
        /// </summary>
        private IEnumerable<String> SelectedFiles(bool clipsOnly)
        {
            IEnumerable<String> files = this.Items.Where(i => i.IsSelected).SelectMany(i =>
                Directory.Exists(i.Path) ? Directory.GetFiles(i.Path, "*", SearchOption.AllDirectories) :
                File.Exists(i.Path) ? new[] { i.Path } : new String[0]);
            return (clipsOnly ? files.Where(f => f.EndsWith(CLIP_EXTENSION, StringComparison.OrdinalIgnoreCase)) : files).ToList();
        }

        private void Preview(bool clipsOnly)
        {
            this.PreviewText = String.Join(Environment.NewLine, SelectedFiles(clipsOnly));
        }

        private bool CreateZip(String filename, bool clipsOnly)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(filename));
            bool result = Zip.Create(this.Branch, filename, SelectedFiles(clipsOnly));
            if (!result)
                this.Log.ErrorCtx(LOG_CTX, "Creating {0} failed.", filename);
            return result;
        }

        private bool CreateRpf(String filename, bool clipsOnly)
        {
            ITarget target = this.Branch.Targets.Values.FirstOrDefault(t => t.Enabled);
            if (target == null)
            {
                this.Log.ErrorCtx(LOG_CTX, "No enabled target to build {0} for.", filename);
                return false;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(filename));
            return Rpf.Create(this.Log, filename, SelectedFiles(clipsOnly), target);
        }
        #endregion // Private Methods
    }
}
