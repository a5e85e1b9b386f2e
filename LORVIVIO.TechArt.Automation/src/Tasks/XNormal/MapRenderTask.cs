/*
 * Renders a map with xNormal for one container and writes it over TargetFilePath. Before
 * execution, the Perforce command list syncs the container's high and low resolution models and
 * the target, then opens the target for edit in the pending changelist. _ExecuteInternal fills the
 * SettingsFile template with a Mesh entry per matching model and saves it into the cache. It then
 * runs xNormal on the saved file, re-encodes the TIFF at _OutputFilePath with LZW compression and
 * copies that file over the target. Each step reads paths set by an earlier one, so the order must
 * stay as it is.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using System.Xml.Serialization;
using Registry = Microsoft.Win32.Registry;

namespace LORVIVIO.TechArt.Automation.Tasks.XNormal
{
    /// <summary>
    /// A task that renders a map from high and low resolution models using xNormal.
    /// </summary>
    [XmlRoot("LORVIVIO.TechArt.Automation.Tasks.XNormal.MapRenderTask")]
    public class MapRenderTask : Task
    {
        public String ContainerName { get; set; }

        public String OutputFileNamePostFix { get; set; }

        public String TargetFilePath { get; set; }

        public int TimeoutInMinutes { get; set; }
        

        /// <summary>
        /// Template for the xNormal settings. The default is an empty element, so a deserialized
        /// one must provide GenerateMaps with a File attribute, and HighPolyModel and LowPolyModel
        /// each holding a Mesh with a File attribute; otherwise _SetupSettings throws.
        /// </summary>
        public XElement SettingsFile { get; set; }

        private String _SettingsFilePath;

        private String _OutputFilePath;

        public MapRenderTask()
        {
            SettingsFile = new XElement("SettingsFile");
        }

        #region Instructions setup methods

        private String[] _GetInputLowModelPathList()
        {
            // Matches files in the branch art tree's lowres folder whose names start with
            // ContainerName and end in "lowres.obj"; for example, "Rock" matches
            // "Rock_01_lowres.obj". An empty result throws.
            String[] GlobList = Directory.GetFiles(String.Format(@"{0}\models\terrain\xnormal\lowres\", _Config.Project.DefaultBranch.Art), String.Format(@"{0}*lowres.obj", ContainerName));
            if (GlobList.Count() == 0)
            {
                throw new Exception(@"Failed to find any low resolution models to use in the render");
            }

            return GlobList;
        }

        private String[] _GetInputHighModelPathList()
        {
            String[] GlobList = Directory.GetFiles(String.Format(@"{0}\models\terrain\xnormal\highres\", _Config.Project.DefaultBranch.Art), String.Format(@"{0}*highres.obj", ContainerName));
            if (GlobList.Count() == 0)
            {
                throw new Exception(@"Failed to find any high resolution models to use in the render");
            }

            return GlobList;
        }
        #endregion

        #region MyTask Method Overrides
        protected override List<Tuple<string, String[]>> _PreExecuteP4CommandList
        {
            get
            {
                // Appends to the list returned by the base property. The sync comes before the
                // edit, so the target is at its latest revision when it is opened in
                // _PendingChangelist.
                List<Tuple<string, String[]>> PreExecuteP4CommandList = base._PreExecuteP4CommandList;
                PreExecuteP4CommandList.Add(
                    new Tuple<String, String[]>(@"sync", 
                        new String[] { 
                            String.Format(@"{0}\models\terrain\xnormal\highres\{1}*", _Config.Project.DefaultBranch.Art, ContainerName),
                            String.Format(@"{0}\models\terrain\xnormal\lowres\{1}*", _Config.Project.DefaultBranch.Art, ContainerName),
                            TargetFilePath }));
                PreExecuteP4CommandList.Add(new Tuple<String, String[]>(@"edit", new String[] { "-c", _PendingChangelist.Number.ToString(), TargetFilePath}));
                return PreExecuteP4CommandList;
            }
        }
        #endregion

        #region Private Methods
        private void _SetupSettings()
        {
            _LogMessage("Setting up xNormal settings.");

            // Setup output file path
            SettingsFile.Element(@"GenerateMaps").Attribute(@"File").SetValue(Path.Combine(_CachePath, "output.tif"));
            
            // Setup input high models
            XElement HighPolyModelElement = SettingsFile.Element("HighPolyModel");
            XElement HighPolyModelElementMesh = HighPolyModelElement.Element("Mesh");
            foreach (String FilePath in _GetInputHighModelPathList())
            {
                // The first Mesh element is a template: it is copied once per model with File
                // replaced, then removed. Two matching models therefore leave two cloned Mesh
                // entries in place of the template.
                XElement HighPolyModelElementMeshClone = new XElement(HighPolyModelElementMesh);
                HighPolyModelElementMeshClone.Attribute("File").SetValue(FilePath);
                HighPolyModelElement.Add(HighPolyModelElementMeshClone);
            }
            HighPolyModelElementMesh.Remove();

            // Setup input low models
            XElement LowPolyModelElement = SettingsFile.Element("LowPolyModel");
            XElement LowPolyModelElementMesh = LowPolyModelElement.Element("Mesh");
            foreach (String FilePath in _GetInputLowModelPathList())
            {
                XElement LowPolyModelElementMeshClone = new XElement(LowPolyModelElementMesh);
                LowPolyModelElementMeshClone.Attribute("File").SetValue(FilePath);
                LowPolyModelElement.Add(LowPolyModelElementMeshClone);
            }
            LowPolyModelElementMesh.Remove();

            // Writes a fixed CurrentTB value under the current user's xNormal registry key before
            // xNormal starts.
            Registry.SetValue(@"HKEY_CURRENT_USER\Software\Alex Doe\xNormal v3", @"CurrentTB", "{0669A6DD-A5B6-41AD-A213-2EDAC01BD4A9}");
        }

        private void _SerializeSettings()
        {
            _SettingsFilePath = Path.Combine(_CachePath, "settings.xml");
            _LogMessage("Serializing settings file to {0}.", _SettingsFilePath);
            // Write task graph to file
            SettingsFile.Save(_SettingsFilePath);
        }

        private void _CopyOutputFileOverTargetFile()
        {
            _LogMessage("Copying to target render file {0}.", TargetFilePath);
            // Overwrites TargetFilePath, which the Perforce command list opened for edit.
            File.Copy(_OutputFilePath, TargetFilePath, true);
        }

        private void _CompressOutputImageFile()
        {
            // Read the image data into an object
            FileStream fs_source = new FileStream(_OutputFilePath, FileMode.Open, FileAccess.Read);
            // Reads the whole file into memory and closes its stream before decoding, because the
            // same path is truncated and rewritten below.
            byte[] buffer = new byte[fs_source.Length];
            fs_source.Read(buffer, 0, (int)fs_source.Length);
            MemoryStream ms_source = new MemoryStream(buffer);
            fs_source.Close();

            // Decode the source TIFF into our frame
            TiffBitmapDecoder TiffDecoder = new TiffBitmapDecoder(ms_source, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);

            // Create destination TIFF
            TiffBitmapEncoder TiffEncoder = new TiffBitmapEncoder();

            // Modify TIFF parameters
            TiffEncoder.Frames = TiffDecoder.Frames;
            // Keeps every decoded frame and changes only the compression, to LZW.
            TiffEncoder.Compression = TiffCompressOption.Lzw;

            // Save TIFF
            FileStream fs_destination = new FileStream(_OutputFilePath, FileMode.Truncate);
            TiffEncoder.Save(fs_destination);
            fs_destination.Close();
        }

        private void _LaunchXNormal()
        {
            _LogMessage("Launching xNormal and passing settings.");
            ManagedProcess XNormalProcess = _CreateManagedProcess("XNormal");
            XNormalProcess.FilePath = String.Format("{0}\\techart\\bin\\xNormal\\x64\\xNormal.exe", _Config.ToolsRootDirectory);
            XNormalProcess.Arguments = _SettingsFilePath;
            XNormalProcess.ResponseTimeOut = TimeSpan.FromMinutes(TimeoutInMinutes);
            // Any nonzero exit code becomes an exception, which stops _ExecuteInternal before the
            // output is compressed or copied.
            if (0 != XNormalProcess.Run())
                throw new Exception("xNormal returned a failure error code. Something went wrong during render process");
        }
        #endregion

        #region MyTask Method Overrides
        protected override void _ExecuteInternal()
        {
            // Set first because the compression step and the copy to the target both read this
            // path.
            _OutputFilePath = Path.Combine(_CachePath, String.Format("output_{0}.tif", OutputFileNamePostFix));
            _SetupSettings();
            _SerializeSettings();
            _LaunchXNormal();
            _CompressOutputImageFile();
            _CopyOutputFileOverTargetFile();
        }
        #endregion
    }
}
