// Stand-in for the record types of the P4.Net client library (P4API), working against a local folder that stands
// in for the Perforce server.
using System;
using System.Collections.Generic;

namespace P4API
{
    /// <summary>
    /// Single-valued tagged fields of a record (e.g. "depotFile", "headRev").
    /// </summary>
    public class FieldDictionary : Dictionary<String, String>
    {
    }

    /// <summary>
    /// Multi-valued tagged fields of a record: "depotFile0", "depotFile1", ... gathered under "depotFile".
    /// </summary>
    public class ArrayFieldDictionary : Dictionary<String, String[]>
    {
    }

    /// <summary>
    /// One tagged record of command output.
    /// </summary>
    public class P4Record
    {
        public FieldDictionary Fields { get; private set; }

        public ArrayFieldDictionary ArrayFields { get; private set; }

        /// <summary>
        /// Single-valued field by name.
        /// </summary>
        public String this[String key]
        {
            get { return this.Fields[key]; }
            set { this.Fields[key] = value; }
        }

        public P4Record()
        {
            this.Fields = new FieldDictionary();
            this.ArrayFields = new ArrayFieldDictionary();
        }
    }

    /// <summary>
    /// A spec form (label, change, client, user, branch) fetched with Fetch_Form and saved with Save_Form.
    /// </summary>
    public class P4Form : P4Record
    {
        /// <summary>
        /// The spec command the form belongs to ("label", "change", ...).
        /// </summary>
        public String FormCommand { get; private set; }

        public P4Form(String formCommand)
        {
            this.FormCommand = formCommand;
        }
    }
}
