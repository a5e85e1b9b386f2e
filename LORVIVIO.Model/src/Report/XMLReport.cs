/*
 * Give XML-based reports a Stream that subclasses set and callers read, disposed together with the
 * report; Dispose is virtual so subclasses can release more, and does nothing while Stream is
 * null.
 */
using System;
using System.IO;
using System.Xml.XPath;

namespace LORVIVIO.Model.Report
{
    public abstract class XMLReport : Report, IReportStreamProvider, IDisposable
    {
        #region Constructor(s)
        public XMLReport()
            : base()
        {
        }

        public XMLReport(String name, String desc)
            : base(name, desc)
        {
        }
        #endregion

        #region Properties
        public Stream Stream
        {
            get;
            protected set;
        }
        #endregion

        #region IDisposable Implementation
        public virtual void Dispose()
        {
            if (null != Stream)
                Stream.Dispose();
        }
        #endregion
    } // XMLReport
}
