/*
 * Locates a shot's grading zip by project configuration and formatted shot name. Its metadata
 * properties read shot.data straight from the archive, once, without extracting anything.
 * ExtractData unpacks the whole archive into a fresh temporary directory, optionally syncing the
 * zip to its head revision first, and leaves deletion of that directory to the caller.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using LORVIVIO.Configuration;
using LORVIVIO.TechArt.Metadata.Objects;
using LORVIVIO.TechArt.Metadata.Serialization;
using LORVIVIO.TechArt.SourceControl;
namespace LORVIVIO.TechArt.Cutscene.Grading
{
    /// <summary>
    /// 
    /// </summary>
    public class ShotDataZipFile
    {
        #region Variables
        /// <summary>
        /// Filled lazily on first metadata access and never refreshed afterwards.
        /// </summary>
        private GradingShotInfo _gradingShotInfo;
        #endregion // Variables
        #region Properties
        /// <summary>
        /// 
        /// </summary>
        public string SourceFbxFilePath { 
            get
            {
                // Only the first access opens the archive; later reads use the cached info.
                if (this._gradingShotInfo == null)
                {
                    this.ReadShotInfoFile();
                }
                return this._gradingShotInfo.SourceFbxFilePath;
            }
            
        }
        /// <summary>
        /// 
        /// </summary>
        public int SourceFbxFileRevision
        {
            get
            {
                if (this._gradingShotInfo == null)
                {
                    this.ReadShotInfoFile();
                }
                return this._gradingShotInfo.SourceFbxFileRevision.Value;
            }
            
        }
        /// <summary>
        /// 
        /// </summary>
        public int SourceCutFileRevision 
        {
            get
            {
                if (this._gradingShotInfo == null)
                {
                    this.ReadShotInfoFile();
                }
                return this._gradingShotInfo.SourceCutFileRevision.Value;
            }
        }
        /// <summary>
        /// Throws when the zip file is missing. It takes the first entry named exactly "shot.data"
        /// at the archive root; without one, it stores info whose revisions are -1 and whose path
        /// and timestamp are null, so later reads give -1, null or DateTime.MinValue and the
        /// archive is not opened again.
        /// </summary>
        private void ReadShotInfoFile()
        {
            if (!this.Exists)
            {
                throw new Exception("Can't extract information from .zip that doesn't exist");
            }
            using (ZipArchive zipArchive = ZipFile.OpenRead(this.ZipFilePath))
            {
                foreach (ZipArchiveEntry entry in zipArchive.Entries)
                {
                    if (entry.FullName == "shot.data")
                    {
                        using (Stream fileStream = entry.Open())
                        {
                            // Returning inside the using blocks still disposes both the entry
                            // stream and the archive.
                            this._gradingShotInfo = Serializer.Deserialize<GradingShotInfo>(fileStream);
                            return;
                        } 
                    }
                }
            }
            //If we get here we didn't find the shot.data file, probably just an old version.  initialize with some placeholders.
            this._gradingShotInfo = new GradingShotInfo()
            {
                SourceCutFileRevision = new Int32Tunable() { Value = -1 },
                SourceFbxFileRevision = new Int32Tunable() { Value = -1 }
            };
        }
        /// <summary>
        /// 
        /// </summary>
        public DateTime GenerationDateTime 
        {
            get
            {
                if (this._gradingShotInfo == null)
                {
                    this.ReadShotInfoFile();
                }
                // A null timestamp, as in the placeholder info, gives DateTime.MinValue instead of
                // throwing.
                if (this._gradingShotInfo.DataTimeStamp == null)
                {
                    return DateTime.MinValue;
                }
                // Parses with the current culture, unlike ShotData's British-then-US fallback, so
                // a text that ShotData accepts can still throw here.
                return DateTime.Parse(this._gradingShotInfo.DataTimeStamp);
            }
        }
        #endregion // Properties
        #region Constructor(s)
        /// <summary>
        /// 
        /// </summary>
        /// <param name="project"></param>
        /// <param name="cutscenePartName"></param>
        /// <param name="shotName"></param>
        public ShotDataZipFile(IProject project, string cutscenePartName, string shotName)
        {
            // The file name comes from Configuration.GetFormatedShotName with ".zip" added, inside
            // the project's shot-data directory.
            String zipFileName = String.Format("{0}.zip", Configuration.GetFormatedShotName(cutscenePartName, shotName));
            this.ZipFilePath = Path.Combine(Configuration.GetShotDataZipFileDirectoryPath(project), zipFileName);
        }
        #endregion // Constructor(s)
        #region Controller Methods
        /// <summary>
        /// 
        /// </summary>
        /// <param name="GetLatest"></param>
        /// <returns></returns>
        public String ExtractData(bool GetLatest = false)
        {
            if (GetLatest)
            {
                this.GetHeadRevision();
            }
            // A random name under the temp path gives each extraction its own directory.
            String TemporaryDirectory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            // Throws when the zip is missing or the directory already exists.
            ZipFile.ExtractToDirectory(ZipFilePath, TemporaryDirectory);
            return (TemporaryDirectory);
        }
        public void GetHeadRevision()
        {
            // Requests the head revision of this one zip path through the source-control helper.
            Perforce.GetHeadRevision(new String[] { this.ZipFilePath });
        }
        #endregion // Controller Methods

        public string ZipFilePath { get; private set; }

        public bool Exists
        {
            // Checked on each access, so it reflects the file system at the moment of the call.
            get { return File.Exists(this.ZipFilePath); }
        }
    }
} // LORVIVIO.TechArt.Cutscene.Grading namespace
