/*
 * Loads a capture XML document into a test session: the platform, the build, and one TestResults
 * per results/Item element, plus a timestamp supplied by the caller rather than read from the
 * file. Two constructors read from a file path or an open stream and share Parse; a third merges
 * several sessions into one. Build and Platform have private setters, so they come only from the
 * XML or from the first merged session.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using LORVIVIO.Base.Logging;

namespace LORVIVIO.Model.Statistics.Captures
{
    [System.Runtime.Serialization.DataContract]
    public class TestSession
    {
        #region Properties
        [System.Runtime.Serialization.DataMember]
        public String Platform { get; private set; }

        [System.Runtime.Serialization.DataMember]
        public String BuildConfig { get; set; }

        [System.Runtime.Serialization.DataMember]
        public String LevelName { get; set; }

        [System.Runtime.Serialization.DataMember]
        public String Build { get; private set; }

        [System.Runtime.Serialization.DataMember]
        public ICollection<TestResults> TestResults { get; private set; }

        [System.Runtime.Serialization.DataMember]
        public DateTime Timestamp { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        public TestSession(string filename, DateTime timestamp)
        {
            this.TestResults = new Collection<TestResults>();
            this.Timestamp = timestamp;
            // The file is opened read-only and disposed as soon as Parse returns, even if parsing
            // throws.
            using (Stream file = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                Parse(file);
            }
        }

        /// <summary>
        /// The merged session holds the same TestResults objects as its sources, in list order,
        /// rather than copies. Timestamp, Build and Platform come only from the first session, even
        /// when later ones differ. An empty list leaves them at null and at the default DateTime.
        /// </summary>
        public TestSession(List<TestSession> testSessions)
        {
            this.TestResults = new Collection<TestResults>();
            if (testSessions.Count > 0)
            {
                foreach (TestSession testSession in testSessions)
                {
                    foreach (TestResults testResults in testSession.TestResults)
                    {
                        this.TestResults.Add(testResults);
                    }
                }

                this.Timestamp = testSessions.First().Timestamp;
                this.Build = testSessions.First().Build;
                this.Platform = testSessions.First().Platform;
            }
        }

        /// <summary>
        /// The caller keeps ownership of the stream: the XmlReader wrapping it is disposed, but
        /// with default settings that does not close the stream.
        /// </summary>
        public TestSession(Stream stream, DateTime timestamp)
        {
            this.TestResults = new Collection<TestResults>();
            this.Timestamp = timestamp;
            Parse(stream);
        }
        #endregion // Constructor(s)

        #region Private Methods
        private void Parse(Stream stream)
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            // DTDs are parsed rather than rejected, and because XmlResolver is null, no external
            // resource that the DTD names is fetched. Whitespace-only text nodes are dropped while
            // loading.
            settings.DtdProcessing = DtdProcessing.Parse;
            settings.XmlResolver = null;
            settings.IgnoreWhitespace = true;

            XDocument resultDocument;
            using (XmlReader reader = XmlReader.Create(stream, settings))
            {
                resultDocument = XDocument.Load(reader);
            }

            // Only the root's platform, buildversion and results children are read. A missing one
            // leaves its property null or the collection empty.
            XElement platformElement = resultDocument.Root.Element("platform");
            if (platformElement != null)
            {
                this.Platform = platformElement.Value;
            }

            XElement buildElement = resultDocument.Root.Element("buildversion");
            if (buildElement != null)
            {
                this.Build = buildElement.Value;
            }

            XElement testResultsElement = resultDocument.Root.Element("results");
            if (testResultsElement != null)
            {
                foreach (XElement testElement in testResultsElement.Elements("Item"))
                {
                    TestResults test = new TestResults(testElement);
                    this.TestResults.Add(test);
                }
            }
        }
        #endregion // Private Methods
    } // TestSession
}
