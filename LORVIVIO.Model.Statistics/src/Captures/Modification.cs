using System;
using System.Collections.Generic;
using System.Linq;

namespace LORVIVIO.Model.Statistics.Captures
{
    /// <summary>
    /// All files checked in under one changelist, with shared details taken from its first entry.
    /// </summary>
    public class Modification : IComparable<Modification>
    {
        #region Properties
        /// <summary>
        /// Changelist number for this modification; unique key.
        /// </summary>
        public uint Changelist { get; private set; }

        /// <summary>
        /// Username of the committer of this modification.
        /// </summary>
        public string Username { get; private set; }

        /// <summary>
        /// Committer's checkin comment for this modification.
        /// </summary>
        public string Comment { get; private set; }

        /// <summary>
        /// Time at which this modification was checked in.
        /// </summary>
        public DateTime Time { get; private set; }

        /// <summary>
        /// URL for this modification.
        /// </summary>
        public String Url { get; private set; }

        public IList<String> Files { get; private set; }
        #endregion // Properties

        #region Constructor
        /// <summary>
        /// Constructor; the Modifications class creates these
        /// upon parsing the modifications XML file.
        /// </summary>
        public Modification(IEnumerable<ModificationInfo> infos)
        {
            if (!infos.Any())
                throw new ArgumentException("No modification infos supplied when attempting to create a new modification object.");

            // Username, comment, time and URL come from the first info only; differing values in
            // later infos are dropped.
            this.Changelist = infos.First().Changelist;
            this.Username = infos.First().Username;
            this.Comment = infos.First().Comment;
            this.Time = infos.First().Time;
            this.Url = infos.First().Url;
            this.Files = new List<String>();
            // Every info adds its path, so duplicate entries give duplicate paths.
            foreach (ModificationInfo info in infos)
            {
                this.Files.Add(info.DepotPath);
            }
        }
        #endregion // Constructor

        #region IComparable<T> Interface Methods
        /// <summary>
        /// Ordering by changelist number only; a null other sorts first.
        /// </summary>
        public int CompareTo (Modification other)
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
        #endregion // IComparable<T> Interface Methods
    } // Modification 
} // LORVIVIO.Model.Statistics.Captures namespace
