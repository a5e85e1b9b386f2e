/*
 * Holds the values for a new time entry on a bug and turns them into an XML document. The
 * constructor sets every property once, defaulting the department to Development and the
 * attachment to none. Serialize writes these values under a BugTimeRecord root. It uses the bugId,
 * timeType, time and attributeTimeToId element names that BugTimeRecord reads.
 */
using System;
using System.Xml.Linq;

namespace LORVIVIO.Interop.Bugstar
{
    public class BugTimeRecordCreator
    {
        #region Properties
        public uint BugId { get; }

        public uint TimeInMinutes { get; }

        public TimeType TimeType { get; }

        public string CommentText { get; }

        public uint? AttributeTimeToId { get; }

        /// <summary>
        /// Gets the attachment id for this time record entry.
        /// </summary>
        public uint? AttachmentId { get; }
        #endregion // Properties

        #region Constructor(s)
        public BugTimeRecordCreator(uint bugId, uint timeInMinutes, TimeType timeType, String comment, uint? attributeTimeToId, uint? attachmentId = null, DepartmentTimeType departmentTimeType = DepartmentTimeType.Development)
        {
            this.BugId = bugId;
            this.TimeInMinutes = timeInMinutes;
            this.TimeType = timeType;
            this.CommentText = comment;
            this.AttributeTimeToId = attributeTimeToId;
            this.AttachmentId = attachmentId;
            this.DepartmentTimeType = departmentTimeType;
        }

        /// <summary>
        /// The best department to count this time as
        /// </summary>
        public DepartmentTimeType DepartmentTimeType { get;  }

        /// <summary>
        /// A null AttributeTimeToId, AttachmentId or CommentText gives an empty element rather than
        /// an omitted one, because LINQ to XML ignores null content. TimeType and
        /// DepartmentTimeType are written through ToString. The time element holds whole minutes as
        /// text, so 90 becomes "90".
        /// </summary>
        public XDocument Serialize()
        {
            var doc = new XDocument(
                new XDeclaration("1.0", "utf-8", "yes"),
                new XElement("BugTimeRecord",
                    new XElement("bugId", BugId.ToString()),
                    new XElement("timeType", TimeType.ToString()),
                    new XElement("departmentTimeType", DepartmentTimeType.ToString()), 
                    new XElement("time", TimeInMinutes.ToString()),
                    new XElement("attributeTimeToId", AttributeTimeToId),
                    new XElement("commentText", CommentText),
                    new XElement("attachmentId", AttachmentId)
                    )
                    );

            return (doc);
        }
        #endregion // Constructor(s)
    } // BugTimeRecordCreator
} // LORVIVIO.Interop.Bugstar
