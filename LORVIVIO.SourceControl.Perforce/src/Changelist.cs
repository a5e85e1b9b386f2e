using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using P4API;
using LORVIVIO.Base.Extensions;
using LORVIVIO.SourceControl.Perforce.Attributes;
using LORVIVIO.SourceControl.Perforce.Util;

namespace LORVIVIO.SourceControl.Perforce
{

    /// <summary>
    /// Built from one describe record. Fields missing from the record fall back to 0,
    /// DateTime.MinValue or an empty string.
    /// </summary>
    public class Changelist
    {
        #region Properties
        /// <summary>
        /// Changelist number [0 if default].
        /// </summary>
        public uint Number { get; private set; }

        /// <summary>
        /// Changelist submission time.
        /// </summary>
        public DateTime Time { get; private set; }

        /// <summary>
        /// Changelist status.
        /// </summary>
        public ChangelistState Status { get; private set; }

        public ChangelistVisibility Visibility { get; private set; }

        /// <summary>
        /// Changelist author/owner (per server).
        /// </summary>
        public String Username { get; private set; }

        /// <summary>
        /// Changelist author/owner's workspace/client.
        /// </summary>
        public String Client { get; private set; }

        public String Path { get; private set; }

        /// <summary>
        /// Changelist description.
        /// </summary>
        public String Description { get; private set; }

        /// <summary>
        /// Enumerable of files in the changelist; without action (depot filename).
        /// </summary>
        public IEnumerable<String> Files { get; private set; }

        public IEnumerable<uint> FileSizes { get; private set; }
        #endregion // Properties

        #region Constructors
        public Changelist(P4 p4, P4Record changes)
        {
            InitFromRecord(p4, changes);
        }
        
        /// <summary>
        /// If describe reports any error, InitFromRecord never runs and every property keeps its
        /// type default, so Files, FileSizes and the strings stay null. Only the first record is
        /// used.
        /// </summary>
        public Changelist(P4 p4, int changelist)
        {
            Debug.Assert(p4.IsValidConnection(true, true));
            P4RecordSet recordSet = p4.Run("describe", false, changelist.ToString());
            if (0 == recordSet.Errors.Length)
            {
                InitFromRecord(p4, recordSet.Records[0]);
            }
        }
        #endregion // Constructors

        #region Static Controller Methods
        /// <summary>
        /// Retrieve and return the specified Perforce changelist or 
        /// changelists.
        /// </summary>
        /// <param name="changelists">Changelist ids to retrieve data for.</param>
        public static Changelist[] Create(P4 p4, params int[] changelists)
        {
            // All numbers go to a single describe call. The result has one Changelist per returned
            // record, in record order, so it can be shorter than the input.
            Debug.Assert(p4.IsValidConnection(true, true));
            P4RecordSet recordSet = p4.Run(
                "describe",
                false,
                changelists.Select(cl => cl.ToString()).ToArray());

            return Create(p4, recordSet);
        }

        /// <summary>
        /// Retrieve and return the specified Perforce changelist or 
        /// changelists.
        /// </summary>
        public static Changelist[] Create(P4 p4, P4RecordSet recordSet)
        {
            List<Changelist> changelists = new List<Changelist>();
            foreach (P4Record record in recordSet)
                changelists.Add(new Changelist(p4, record));

            return changelists.ToArray();
        }

        /// <summary>
        /// Retrieve and return the Perforce changelist described in the
        /// specified record set from a p4 changes command.  The requirement
        /// for this is that the record set contains the key 'change' for all
        /// records.
        /// </summary>
        public static Changelist[] CreateFromChangesRecords(P4 p4, P4RecordSet recordSet)
        {
            // Throws if any record lacks 'change' or holds a non-numeric value.
            IEnumerable<int> changelistNumbers = recordSet.Records.Select(r => (int.Parse(r.Fields["change"])));
            return Create(p4, changelistNumbers.ToArray());
        }

        /// <summary>
        /// Retrieve and return the Perforce changelist described in the
        /// specified record set from a p4 changes command. The requirement
        /// for this is that the record set contains the key 'change' for all
        /// records.
        /// </summary>
        public static Changelist[] CreateFromChangesRecords(P4 p4, IEnumerable<P4RecordSet> recordSets)
        {
            // Numbers from every set are gathered for one describe call. A number present in
            // several sets is passed more than once.
            ICollection<int> changelistNumbers = new List<int>();
            foreach (P4RecordSet recordSet in recordSets)
            {
                IEnumerable<int> numbers = recordSet.Records.Select(r => (int.Parse(r.Fields["change"])));
                changelistNumbers.AddRange(numbers);
            }

            return (Create(p4, changelistNumbers.ToArray()));
        }
        #endregion // Static Controller Methods

        #region Private Methods
        private void InitFromRecord(P4 p4, P4Record describe)
        {
            this.Number = RecordParser.GetChangelistField(describe, "change", 0);
            this.Time = RecordParser.GetDateTimeField(p4, describe, "time", DateTime.MinValue);
            this.Username = RecordParser.GetStringField(describe, "user", "");
            this.Client = RecordParser.GetStringField(describe, "client", "");
            this.Description = RecordParser.GetStringField(describe, "desc", "");
            this.Path = RecordParser.GetStringField(describe, "path", "");

            // Status
            String status = RecordParser.GetStringField(describe, "status", "");
            // A status string with no matching enum constant maps to Unknown.
            this.Status = PerforceConstantAttribute.GetEnumValueFromString<ChangelistState>(status, ChangelistState.Unknown);

            // Changelist visibility
            String visiblity = RecordParser.GetStringField(describe, "changeType", "");
            this.Visibility = PerforceConstantAttribute.GetEnumValueFromString<ChangelistVisibility>(visiblity, ChangelistVisibility.Unknown);

            // Files and filesizes.
            List<String> files = new List<String>();
            List<uint> fileSizes = new List<uint>();
            // FileSizes stays parallel to Files, with one entry per depot file. With three depot
            // files and two fileSize entries, sizes come out as [s0, s1, 0]. A record without a
            // depotFile array gives empty lists.
            if (describe.ArrayFields.ContainsKey("depotFile"))
            {
                int numFiles = describe.ArrayFields["depotFile"].Length;
                for (int n = 0; n < numFiles; n++)
                {
                    String action = describe.ArrayFields["action"][n];
                    files.Add(describe.ArrayFields["depotFile"][n]);
                    if (describe.ArrayFields.ContainsKey("fileSize") &&
                        describe.ArrayFields["fileSize"].Length > n)
                    {
                        uint size = 0;
                        // A value that fails to parse leaves size at 0.
                        UInt32.TryParse(describe.ArrayFields["fileSize"][n], out size);
                        fileSizes.Add((uint)size);
                    }
                    else
                    {
                        fileSizes.Add((uint)0);
                    }
                }
            }
            this.Files = files;
            this.FileSizes = fileSizes;
        }
        #endregion // Private Methods
    } // Changelist
} // LORVIVIO.SourceControl.Perforce
