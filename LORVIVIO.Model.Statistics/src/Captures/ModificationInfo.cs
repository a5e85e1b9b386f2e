/*
 * Parses one file entry of a change from an XML element into committer, link, comment, changelist
 * number, time, and folder and file names. Entries are ordered by changelist number only.
 * Modifications creates one of these per Modification element and groups them by Changelist, so
 * entries that share a number become one Modification.
 */
using System;
using System.Xml.Linq;

namespace LORVIVIO.Model.Statistics.Captures
{
    public class ModificationInfo : IComparable<ModificationInfo>
    {
        #region Properties
        /// <summary>
        /// Username of the committer of this modification.
        /// </summary>
        public String Username { get; private set; }

        /// <summary>
        /// Not set by the XML constructor, so it stays null unless assigned.
        /// </summary>
        [Obsolete("Email address in the modifications.xml file is invalid, we need to generate it manually using the username/p4.")]
        public String Email { get; set; }

        public string Url { get; private set; }

        public string Comment { get; private set; }

        public uint Changelist { get; private set; }

        public DateTime Time { get; private set; }

        public string File { get; private set; }

        public string Folder { get; private set; }

        public String DepotPath
        {
            get
            {
                // Joins folder and file with a slash, so Folder "src/game" and File "main.cpp"
                // give "src/game/main.cpp". If both are missing, the result is "/".
                return String.Format(@"{0}/{1}", this.Folder, this.File);
            }
        }
        #endregion // Properties

        #region Constructor
        /// <summary>
        /// Each child element is optional; a missing one leaves its property null, zero or
        /// DateTime.MinValue.
        /// </summary>
        public ModificationInfo(XElement element)
        {
            XElement userNameElem = element.Element("UserName");
            if (null != userNameElem)
                this.Username = userNameElem.Value;

            XElement urlElem = element.Element("Url");
            if (null != urlElem)
                this.Url = urlElem.Value;

            XElement commentElem = element.Element("Comment");
            // Turns each two-character backslash-n sequence in the stored text into a real line
            // break.
            if (null != commentElem)
                this.Comment = commentElem.Value.Replace("\\n", "\n");

            XElement changeNumElem = element.Element("ChangeNumber");
            // uint.Parse here and DateTime.Parse below throw on text they cannot read, which fails
            // the whole construction.
            if (null != changeNumElem)
                this.Changelist = uint.Parse(changeNumElem.Value);

            XElement modifyTimeElem = element.Element("ModifiedTime");
            if (null != modifyTimeElem)
                this.Time = DateTime.Parse(modifyTimeElem.Value);

            XElement fileElem = element.Element("FileName");
            if (null != fileElem)
                this.File = fileElem.Value;

            XElement folderElem = element.Element("FolderName");
            if (null != folderElem)
                this.Folder = folderElem.Value;
        }
        #endregion // Constructor

        #region Public Methods
        // System.IComparable wrapper
        public int CompareTo(ModificationInfo other)
        {
            // A null value means that this object is greater.
            if (other == null)
            {
                return 1;
            }
            else
            {
                return (this.Changelist.CompareTo(other.Changelist));
            }
        }
        #endregion // Public Methods
    } // ModificationInfo
} // LORVIVIO.Model.Statistics.Captures namespace
