using System;
using System.Xml;
using System.Xml.Linq;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.XPath;

namespace LORVIVIO.Model.Statistics.Captures
{
    /// <summary>
    /// This class represents a set of modifications in a game build that's contained in a
    /// modifications.xml file.
    /// </summary>
    public class Modifications
    {
        #region Properties
        /// <summary>
        /// List of all the modifications present in the modifications file.
        /// </summary>
        public IList<Modification> AllModifications { get; private set; }
        #endregion // Properties

        #region Constructor
        /// <summary>
        /// Constructor, parsing a modifications.xml file at the given filename.
        /// </summary>
        public Modifications(String filename)
        {
            // Created before parsing so the list is empty, not null, when the file is absent.
            this.AllModifications = new List<Modification>();
            this.ParseModificationsFile(filename);
        }
        #endregion // Constructor

        #region Private Methods
        private void ParseModificationsFile(String filename)
        {
            // A missing file is not an error; the result is simply an empty list.
            if (File.Exists(filename))
            {
                IList<ModificationInfo> infos = new List<ModificationInfo>();
                using (System.IO.Stream stream = File.OpenRead(filename))
                {
                    // DTDs are ignored and no resolver is set, so external references in the file
                    // are never fetched.
                    XmlReaderSettings settings = new XmlReaderSettings();
                    settings.DtdProcessing = DtdProcessing.Ignore;
                    settings.XmlResolver = null;
                    XDocument xDoc;
                    using (XmlReader reader = XmlReader.Create(stream, settings))
                    {
                        xDoc = XDocument.Load(reader);
                    }

                    // Fetch modification information.
                    IEnumerable<XElement> modifications = xDoc.XPathSelectElements("//ArrayOfModification/Modification");
                    foreach (XElement modification in modifications)
                    {
                        infos.Add(new ModificationInfo(modification));
                    }
                }

                // One Modification per changelist; groups keep the order in which each changelist
                // first appears in the file.
                foreach (IGrouping<uint, ModificationInfo> group in infos.GroupBy(item => item.Changelist))
                {
                    this.AllModifications.Add(new Modification(group));
                }
            }
        }
        #endregion // Private Methods
    } // Modifications
} // LORVIVIO.Model.Statistics.Captures namespace
