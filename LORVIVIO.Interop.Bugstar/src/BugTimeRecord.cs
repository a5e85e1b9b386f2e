/*
 * Reads one time-tracking entry for a bug from an XML element into read-only properties. The
 * element constructor runs Deserialise, which fills each value from its child element when that
 * child is present. The parameterless constructor leaves every value at its default. A number that
 * fails to parse leaves its value at zero, and any exception raised while loading reaches the
 * caller as an ArgumentException.
 */
using System;
using System.Globalization;
using System.Xml.Linq;

namespace LORVIVIO.Interop.Bugstar
{
    public sealed class BugTimeRecord
    {
        #region Properties
        /// <summary>
        /// Backing field rather than an auto-property because it is passed directly as the out
        /// target of uint.TryParse.
        /// </summary>
        private uint _bugId;

        public TimeType TimeType { get; private set; }

        private float _time;
        public float Time => _time;

        private int _attributeTimeToId;
        public int AttributeTimeToId => _attributeTimeToId;

        public DateTime CreatedAt
        {
            get; private set;
        }

        public uint BugId
        {
            get { return _bugId; }
        }
        #endregion // Properties

        #region Constructors
        /// <summary>
        /// Create an institally uninitialised BugTimeRecord
        /// </summary>
        public BugTimeRecord() { }

        /// <summary>
        /// Create an initialised BugTimeRecord from a xml description
        /// </summary>
        /// <param name="element"></param>
        public BugTimeRecord(XElement element)
        {
            Deserialise(element);
        }
        #endregion // Constructors

        #region Private Methods
        /// <summary>
        /// Each child element is optional, and a missing one leaves its property untouched. A
        /// failed TryParse writes zero into the field, so a bugId of "abc" gives BugId 0.
        /// </summary>
        private void Deserialise(XElement xmlBugElem)
        {
            try
            {
                XElement xmlBugIdElem = xmlBugElem.Element("bugId");
                if (xmlBugIdElem != null)
                {
                    uint.TryParse(xmlBugIdElem.Value, out _bugId);
                }

                XElement xmlTimeTypeElem = xmlBugElem.Element("timeType");
                if (xmlTimeTypeElem != null)
                {
                    TimeType = TimeTypeUtils.FromBugstarString(xmlTimeTypeElem.Value);
                }

                XElement xmlTimeElem = xmlBugElem.Element("time");
                if (xmlTimeElem != null)
                {
                    // Parsed with the invariant culture, the service's point decimal separator.
                    float.TryParse(xmlTimeElem.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out _time);
                }

                XElement xmlAttributeTimeTo = xmlBugElem.Element("attributeTimeToId");
                if (xmlAttributeTimeTo != null)
                {
                    int.TryParse(xmlAttributeTimeTo.Value, out _attributeTimeToId);
                }

                XElement xmlCreatedAt = xmlBugElem.Element("createdAt");
                // CreatedAt is assigned only when the parse succeeds, and that parse uses the
                // current culture. An unparseable value leaves CreatedAt at its default of
                // DateTime.MinValue.
                DateTime createdAtOut = DateTime.MinValue;
                if (xmlCreatedAt != null)
                {
                    if (DateTime.TryParse(xmlCreatedAt.Value, out createdAtOut))
                    {
                        this.CreatedAt = createdAtOut;
                    }
                }
            }
            catch (Exception ex)
            {
                // Wraps any failure, such as a null element, in a single exception type and keeps
                // the cause as the inner exception.
                throw new ArgumentException("Failed to load Bug information.", ex);
            }
        }
        #endregion // Private Methods
    } // BugTimeRecord
} // LORVIVIO.Interop.Bugstar
