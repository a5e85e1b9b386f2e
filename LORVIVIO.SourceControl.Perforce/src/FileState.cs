using System;
using System.Collections.Generic;
using P4API;
using LORVIVIO.SourceControl.Perforce.Attributes;
using LORVIVIO.SourceControl.Perforce.Util;

namespace LORVIVIO.SourceControl.Perforce
{

    /// <summary>
    /// State of a file on the server and in the client workspace, built from one fstat record.
    /// </summary>
    public class FileState
    {
        #region Properties
        public String DepotFilename
        {
            get;
            private set;
        }

        /// <summary>
        /// Local filename in the client workspace.
        /// </summary>
        public String ClientFilename
        {
            get;
            private set;
        }

        /// <summary>
        /// True when the client view maps the file.
        /// </summary>
        public bool IsMapped
        {
            get;
            private set;
        }

        /// <summary>
        /// Action of the head revision; Unknown when the file is not in the depot.
        /// </summary>
        public FileAction HeadAction
        {
            get;
            private set;
        }

        /// <summary>
        /// Head revision number; 0 when the file is not in the depot.
        /// </summary>
        public int HeadRevision
        {
            get;
            private set;
        }

        /// <summary>
        /// Revision in the client workspace; 0 when the client does not have the file.
        /// </summary>
        public int HaveRevision
        {
            get;
            private set;
        }

        /// <summary>
        /// Action the file is opened for in this client; Unknown when not opened.
        /// </summary>
        public FileAction OpenAction
        {
            get;
            private set;
        }

        /// <summary>
        /// True when another client has the file opened.
        /// </summary>
        public bool OtherOpen
        {
            get;
            private set;
        }
        #endregion // Properties

        #region Constructor
        /// <summary>
        /// Construct a Perforce FileState object from a filename (depot, client or local).
        /// </summary>
        public FileState(P4Connection p4, String filename)
        {
            // Only the first fstat record is used; with none the properties keep type defaults.
            P4RecordSet recordSet = p4.Run("fstat", filename);
            if (0 == recordSet.Errors.Length && recordSet.Records.Length > 0)
                InitFromRecord(recordSet.Records[0]);
        }

        /// <summary>
        /// Create a Perforce FileState from a p4 fstat record.
        /// </summary>
        public FileState(P4Record record)
        {
            InitFromRecord(record);
        }
        #endregion // Constructor

        #region Controller Methods
        /// <summary>
        /// Create an array of FileState objects for the specified files; one per fstat record, so files that
        /// do not exist are left out.
        /// </summary>
        public static FileState[] Create(P4Connection p4, params String[] filenames)
        {
            if (null == p4)
                throw new ArgumentNullException("p4");
            if (null == filenames)
                throw new ArgumentNullException("filenames");

            List<FileState> states = new List<FileState>();
            if (0 == filenames.Length)
                return (states.ToArray());
            P4RecordSet recordSet = p4.Run("fstat", filenames);
            foreach (P4Record record in recordSet)
                states.Add(new FileState(record));
            return (states.ToArray());
        }
        #endregion // Controller Methods

        #region Private Methods
        private void InitFromRecord(P4Record fstat)
        {
            this.DepotFilename = RecordParser.GetStringField(fstat, "depotFile", "");
            this.ClientFilename = RecordParser.GetStringField(fstat, "clientFile", "");
            this.IsMapped = RecordParser.IsFlagPresent(fstat, "isMapped");
            this.HeadAction = PerforceConstantAttribute.GetEnumValueFromString<FileAction>(
                RecordParser.GetStringField(fstat, "headAction", ""), FileAction.Unknown);
            this.HeadRevision = RecordParser.GetIntField(fstat, "headRev", 0);
            this.HaveRevision = RecordParser.GetIntField(fstat, "haveRev", 0);
            this.OpenAction = PerforceConstantAttribute.GetEnumValueFromString<FileAction>(
                RecordParser.GetStringField(fstat, "action", ""), FileAction.Unknown);
            this.OtherOpen = RecordParser.IsFlagPresent(fstat, "otherOpen");
        }
        #endregion // Private Methods
    }

} // LORVIVIO.SourceControl.Perforce namespace
