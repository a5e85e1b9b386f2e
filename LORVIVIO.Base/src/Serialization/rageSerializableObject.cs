using System;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using XmlSerializationAttributes = System.Xml.Serialization;

using LORVIVIO.Base.Command;

namespace LORVIVIO.Base.Serialization
{
    /// <summary>
    /// LoadFile fills this instance through the virtual CopyFrom(IRageClonableObject), so loaded
    /// state survives only as far as that copy reaches; this base copies just the two path
    /// properties.
    /// </summary>
    [Serializable]
    public abstract class rageSerializableObject : IRageClonableObject
    {
        #region Member Data
        /// <summary>
        /// OriginalFileLocation is written to the XML while CurrentFilename is XmlIgnore, so after
        /// a load the first names the save directory and the second the file actually read.
        /// </summary>
        private String m_originalFileLocation = string.Empty;
        private String m_currentFilename = string.Empty;
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the directory the object was originally saved to.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public String OriginalFileLocation
        {
            get { return m_originalFileLocation; }
            set { m_originalFileLocation = value; }
        }

        /// <summary>
        /// Gets or sets the file the object was last saved to or loaded from.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [XmlSerializationAttributes.XmlIgnore]
        public String CurrentFilename
        {
            get { return m_currentFilename; }
            set { m_currentFilename = value; }
        }
        #endregion // Properties
        
        #region Object Overrides
        /// <summary>
        /// Equality is reference identity: both overloads end in object.Equals, which keeps it
        /// consistent with GetHashCode.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return (false);
            if (base.Equals(obj))
                return (true);
            if (obj is rageSerializableObject)
                return Equals(obj as rageSerializableObject);
            return (false);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        #endregion // Object Overrides

        #region IRageClonableObject Interface
        public virtual void CopyFrom(IRageClonableObject other)
        {
            if (other == null)
                return;

            if (other is rageSerializableObject)
                CopyFrom(other as rageSerializableObject);
        }

        public virtual void Reset()
        {
            this.OriginalFileLocation = String.Empty;
            this.CurrentFilename = String.Empty;
        }

        public abstract object Clone();
        #endregion // IRageClonableObject Interface

        #region Class Specific Methods
        public void CopyFrom(rageSerializableObject other)
        {
            if (other == null)
                return;

            if (this.Equals(other))
                return;

            this.OriginalFileLocation = other.OriginalFileLocation;
            this.CurrentFilename = other.CurrentFilename;
        }

        public bool Equals(rageSerializableObject other)
        {
            if (other == null)
                return (false);
            return base.Equals(other);
        }
        #endregion // Class Specific Methods

        #region Static Methods
        public string GetRelativePath(string path)
        {
            return GetRelativePath(this.OriginalFileLocation, path);
        }

        public string GetAbsolutePath(string path)
        {
            if (!string.IsNullOrEmpty(this.CurrentFilename))
            {
                return GetAbsolutePath(this.OriginalFileLocation, Path.GetDirectoryName(this.CurrentFilename), path);
            }
            else
            {
                // An empty current path leaves Path.GetFullPath to resolve from the process
                // working directory whenever GetAbsolutePath falls back to it.
                return GetAbsolutePath(this.OriginalFileLocation, String.Empty, path);
            }
        }
        #endregion // Static Methods

        #region Static Helper Methods
        /// <summary>
        /// Saves an instance of this rageSerializableObject to file.
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="status"></param>
        public void SaveFile(String filename, out rageStatus status)
        {
            TextWriter fileWriter = null;
            try
            {
                fileWriter = new StreamWriter(filename);
                XmlSerializer serOut = new XmlSerializer(this.GetType());
                // Set before Serialize so the directory is written into the XML. A failing
                // StreamWriter leaves both properties unchanged; a failing Serialize does not.
                // E.g. data\a.xml under working directory c:\work gives c:\work\data.
                this.OriginalFileLocation = Path.GetDirectoryName(Path.GetFullPath(filename));
                this.CurrentFilename = filename;
                serOut.Serialize(fileWriter, this);
            }
            catch (System.Exception ex)
            {
                status = new rageStatus(String.Format("Error serializing '{0}': {1}", filename, ex.Message));
                return;
            }
            finally
            {
                if (fileWriter != null)
                    fileWriter.Close();
            }

            status = new rageStatus();
        }

        /// <summary>
        /// Loads an instance of this rageSerializableObject from file.
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="status"></param>
        public void LoadFile(String filename, out rageStatus status)
        {
            FileStream fs = null;
            try
            {
                fs = new FileStream(filename, FileMode.Open, FileAccess.Read);
                XmlSerializer serIn = new XmlSerializer(this.GetType());
                Object deserObj = serIn.Deserialize(fs);
                if (deserObj == null)
                {
                    status = new rageStatus(String.Format("Unable to deserialize '{0}'", filename));
                    return;
                }

                // CopyFrom runs before CurrentFilename is set because the deserialized instance
                // holds an empty CurrentFilename (it is XmlIgnore), and copying it afterwards
                // would blank the value. OriginalFileLocation keeps what the XML holds, the
                // directory the file was saved to.
                this.CopyFrom(deserObj as IRageClonableObject);
                this.CurrentFilename = Path.GetFullPath(filename);
            }
            catch (System.Exception ex)
            {
                status = new rageStatus(String.Format("Error deserializing '{0}': {1}", filename, ex.Message));
                return;
            }
            finally
            {
                if (fs != null)
                    fs.Close();
            }

            status = new rageStatus();
        }

        /// <summary>
        /// Serialize this object to a string.
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        public string Serialize(out rageStatus status)
        {
            // GetTempFileName creates an empty file on disk, so every return path below deletes
            // it.
            string tempfile = Path.GetTempFileName();
            // Written directly rather than through SaveFile so OriginalFileLocation and
            // CurrentFilename keep their values, both in this object and in the text.
            TextWriter fileWriter = null;
            try
            {
                fileWriter = new StreamWriter(tempfile);
                XmlSerializer serOut = new XmlSerializer(this.GetType());
                serOut.Serialize(fileWriter, this);
                status = new rageStatus();
            }
            catch (System.Exception ex)
            {
                status = new rageStatus(String.Format("Error serializing '{0}': {1}", tempfile, ex.Message));
            }
            finally
            {
                if (fileWriter != null)
                    fileWriter.Close();
            }
            if (!status.Success())
            {
                File.Delete(tempfile);
                return null;
            }

            string text = null;
            TextReader reader = null;
            try
            {
                reader = new StreamReader(tempfile);
                text = reader.ReadToEnd();
                // Closed ahead of the File.Delete below, which fails on Windows while the file is
                // still open.
                reader.Close();
            }
            catch (System.Exception ex)
            {
                if (reader != null)
                    reader.Close();
                status = new rageStatus(String.Format("{0} Error loading tempfile '{1}': {2}", 
                    GetType().Name, tempfile, ex.Message));
                File.Delete(tempfile);
                return null;
            }

            File.Delete(tempfile);
            return text;
        }

        /// <summary>
        /// Deserialize a string into this object.
        /// </summary>
        /// <param name="serializedText"></param>
        /// <param name="status"></param>
        public void Deserialize(String serializedText, out rageStatus status)
        {
            string tempfile = Path.GetTempFileName();
            TextWriter tw = null;
            try
            {
                tw = new StreamWriter(tempfile);
                tw.Write(serializedText);
                tw.Close();
            }
            catch (System.Exception ex)
            {
                if (tw != null)
                    tw.Close();
                status = new rageStatus(String.Format("{0} Error writing tempfile '{1}': {2}", 
                    GetType().Name, tempfile, ex.Message));
                File.Delete(tempfile);
                return;
            }

            // LoadFile sets CurrentFilename to the temp file's full path; OriginalFileLocation is
            // whatever the XML text holds.
            LoadFile(tempfile, out status);
            File.Delete(tempfile);
        }

        /// <summary>
        /// Return the relative path between two paths.
        /// 
        /// Example:
        ///   Path1 = c:\test\path
        ///   Path2 = c:\test2\home\me\stuff
        ///   Result = ..\..\test2\home\me\stuff
        /// </summary>
        /// <param name="path1"></param>
        /// <param name="path2"></param>
        /// <returns></returns>
        public static string GetRelativePath(String path1, String path2)
        {
            if (string.IsNullOrEmpty((path1)))
                return path2.Replace('/', '\\');

            if (string.IsNullOrEmpty(path2))
                return string.Empty;

            // Paths on different roots, compared case-insensitively, have no relative form, so
            // path2 comes back whole. Two relative inputs both have an empty root and continue.
            if (Path.GetPathRoot(path1).ToLower() != Path.GetPathRoot(path2).ToLower())
                return path2.Replace('/', '\\');

            // Standardize on backslashes and split into array.
            String[] path1tokens = path1.Replace('/', '\\').Split('\\');
            String[] path2tokens = path2.Replace('/', '\\').Split('\\');

            // Iterate forward until paths start to diverge.
            int path1tokenIdx = 0, path2tokenIdx = 0;
            // path2's last token is never compared or consumed here, so the result always ends
            // with it and path1 is treated as a directory. E.g. c:\dir against c:\dir\f.xml
            // matches "c:" and "dir" and yields f.xml.
            while (path1tokenIdx < path1tokens.Length && path2tokenIdx < path2tokens.Length - 1 &&
                path1tokens[path1tokenIdx].ToLower() == path2tokens[path2tokenIdx].ToLower())
            {
                ++path1tokenIdx;
                ++path2tokenIdx;
            }

            StringBuilder relativePath = new StringBuilder();

            // Remainder of path1 in tokens will produce ".."...
            while (path1tokenIdx < path1tokens.Length)
            {
                // Each path1 token past the common prefix adds one "..\"; in the example above,
                // "test" and "path" give "..\..\".
                relativePath.Append("..");
                relativePath.Append('\\');
                ++path1tokenIdx;
            }

            // Remainder of path2 in tokens will be literally the remaining path.
            while (path2tokenIdx < path2tokens.Length - 1)
            {
                relativePath.Append(path2tokens[path2tokenIdx]);
                relativePath.Append('\\');
                ++path2tokenIdx;
            }
            relativePath.Append(path2tokens[path2tokenIdx]);

            return (relativePath.ToString());
        }

        /// <summary>
        /// Return an absolute path from the relative path.
        /// </summary>
        /// <param name="originalPath"></param>
        /// <param name="currentPath"></param>
        /// <param name="relativePath"></param>
        /// <returns></returns>
        public static String GetAbsolutePath(String originalPath, String currentPath, String relativePath)
        {
            // If the paths are different we're viewing a serialized object from some other location.
            // We want the relative path from its original location since we don't want to replicate
            // the entire structure in the alternative location.
            if (originalPath != null && originalPath.ToLower() != currentPath.ToLower())
            {
                // Leading ".." segments are counted against the original directory's segments
                // minus the drive. When they climb exactly to the root, the path resolves from the
                // original location; otherwise it resolves from currentPath. E.g. c:\proj\data (3
                // tokens) with ..\..\shared\x.xml (depthUp 2) gives c:\shared\x.xml.
                String[] originalTokens = originalPath.Replace('/', '\\').Split(Path.DirectorySeparatorChar);
                String[] relativeTokens = relativePath.Replace('/', '\\').Split(Path.DirectorySeparatorChar);

                int depthUp = 0;
                for (int n = 0; n < relativeTokens.Length; ++n)
                {
                    if (relativeTokens[n] == "..")
                        ++depthUp;
                    else
                        break;
                }

                // Check if number of depth ups is same as the size of our original full path.
                if (depthUp == originalTokens.Length - 1)
                {
                    // Combine the original path and the full relative path to get the full path.
                    return (Path.GetFullPath(Path.Combine(originalPath.Replace('/', '\\'), relativePath.Replace('/', '\\'))));
                }
            }

            // Combine the current path and the full relative path to get the full path.
            return (Path.GetFullPath(Path.Combine(currentPath.Replace('/', '\\'), relativePath.Replace('/', '\\'))));
        }
        #endregion // Static Helper Methods
    } // rageSerializableObject
}
