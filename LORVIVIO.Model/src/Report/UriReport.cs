using System;
using LORVIVIO.Base.Editor.Command;

namespace LORVIVIO.Model.Report
{
    /// <summary>
    /// Add the uri property to the standard report.
    /// </summary>
    public abstract class UriReport : Report, IReportUriProvider
    {
        #region Properties
        /// <summary>
        /// The uri associated with this report.
        /// </summary>
        public Uri Uri
        {
            get { return m_uri; }
            set
            {
                // The assignment goes through SetPropertyValue rather than writing m_uri directly,
                // so the base class handles the change.
                base.SetPropertyValue(value, () => Uri, new PropertySetDelegate(newValue => { m_uri = (Uri)newValue; }));
            }
        }
        private Uri m_uri;
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor; leaves the uri unset.
        /// </summary>
        public UriReport(string name, string desc)
            : base(name, desc)
        {
        }

        /// <summary>
        /// Full constructor
        /// </summary>
        /// <param name="uri"></param>
        public UriReport(Uri uri, string name, string desc)
            : base(name, desc)
        {
            // This uses the property setter rather than the field, so the value goes through
            // SetPropertyValue even during construction.
            Uri = uri;
        }
        #endregion // Constructor(s)
    } // UriReport
} // LORVIVIO.Model.Report
