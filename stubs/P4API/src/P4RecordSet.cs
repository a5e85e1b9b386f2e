// Stand-in for the result sets of the P4.Net client library (P4API), working against a local folder that stands in
// for the Perforce server.
using System;
using System.Collections;
using System.Collections.Generic;

namespace P4API
{
    /// <summary>
    /// Tagged output of a command: its records and the messages, warnings and errors it reported.
    /// </summary>
    public class P4RecordSet : IEnumerable<P4Record>, IDisposable
    {
        public P4Record[] Records { get; private set; }
        public String[] Messages { get; private set; }
        public String[] Warnings { get; private set; }
        public String[] Errors { get; private set; }

        public P4Record this[int index]
        {
            get { return this.Records[index]; }
        }

        internal P4RecordSet(P4Record[] records, String[] messages, String[] warnings, String[] errors)
        {
            this.Records = records;
            this.Messages = messages;
            this.Warnings = warnings;
            this.Errors = errors;
        }

        public bool HasErrors()
        {
            return this.Errors.Length > 0;
        }

        /// <summary>
        /// Nothing to release: the records are held in memory.
        /// </summary>
        public void Dispose()
        {
        }

        public bool HasWarnings()
        {
            return this.Warnings.Length > 0;
        }

        public IEnumerator<P4Record> GetEnumerator()
        {
            return ((IEnumerable<P4Record>)this.Records).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }

    /// <summary>
    /// Plain-text output of a command, one message a line.
    /// </summary>
    public class P4UnParsedRecordSet
    {
        public String[] Messages { get; private set; }
        public String[] Warnings { get; private set; }
        public String[] Errors { get; private set; }

        /// <summary>
        /// The errors, one a line.
        /// </summary>
        public String ErrorMessage
        {
            get { return String.Join(Environment.NewLine, this.Errors); }
        }

        internal P4UnParsedRecordSet(String[] messages, String[] warnings, String[] errors)
        {
            this.Messages = messages;
            this.Warnings = warnings;
            this.Errors = errors;
        }

        public bool HasErrors()
        {
            return this.Errors.Length > 0;
        }

        public bool HasWarnings()
        {
            return this.Warnings.Length > 0;
        }
    }

    /// <summary>
    /// When Run and RunUnParsed throw instead of returning the errors in the set.
    /// </summary>
    public enum P4ExceptionLevels
    {
        NoExceptionOnErrors,
        NoExceptionOnWarnings,
        ExceptionOnBothErrorsAndWarnings,
    }

    /// <summary>
    /// A numbered pending changelist made by P4Connection.CreatePendingChangelist.
    /// </summary>
    public class P4PendingChangelist
    {
        private readonly P4Connection m_connection;

        public int Number { get; private set; }

        public String Description { get; private set; }

        internal P4PendingChangelist(P4Connection connection, int number, String description)
        {
            m_connection = connection;
            this.Number = number;
            this.Description = description;
        }

        /// <summary>
        /// Submits the changelist; the messages say the number it was submitted as.
        /// </summary>
        public P4UnParsedRecordSet Submit()
        {
            return m_connection.RunUnParsed("submit", "-c", this.Number.ToString());
        }

        /// <summary>
        /// Reverts the files open in the changelist.
        /// </summary>
        public P4UnParsedRecordSet Revert()
        {
            return m_connection.RunUnParsed("revert", "-c", this.Number.ToString(), "//...");
        }

        /// <summary>
        /// Deletes the (empty) changelist.
        /// </summary>
        public P4UnParsedRecordSet Delete()
        {
            return m_connection.RunUnParsed("change", "-d", this.Number.ToString());
        }

        public override String ToString()
        {
            return this.Number.ToString();
        }
    }
}
