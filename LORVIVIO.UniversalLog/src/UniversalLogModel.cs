/*
 * Holds a log file's name and a dictionary of message lists keyed by string, and reads the file as
 * XML on construction and on each Reload. Both properties are set only through
 * ModelBase.SetPropertyValue with a delegate that stores the backing field. Reload empties
 * Messages, parses the file and walks the children of /ulog/context. Any failure while loading is
 * logged, and Messages stays empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.XPath;
using System.Xml;
using LORVIVIO.Base.Collections;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Editor;
using LORVIVIO.Base.Editor.Command;

namespace LORVIVIO.UniversalLog
{
    public class UniversalLogModel : ModelBase
    {

        #region Properties
        private String m_sFilename;
        /// <summary>
        /// Filename attached to this model.
        /// </summary>
        public String Filename
        {
            get
            {
                return m_sFilename;
            }
            protected set
            {
                SetPropertyValue(value, () => Filename,
                    new PropertySetDelegate(delegate(Object newValue) { m_sFilename = (String)newValue; }));
            }
        }

        private Dictionary<String, List<UniversalLogMessage>> m_Messages;
        /// <summary>
        /// Log messages from the representing .ulog file.
        /// </summary>
        public Dictionary<String, List<UniversalLogMessage>> Messages
        {
            get
            {
                return m_Messages;
            }
            protected set
            {
                SetPropertyValue(value, () => Messages,
                    new PropertySetDelegate(delegate(Object newValue) { m_Messages = (Dictionary<String, List<UniversalLogMessage>>)newValue; }));
            }
        }
        #endregion // Properties

        #region Initialisation & Loading
        /// <summary>
        /// Constructor; taking Universal Log Filename to load.
        /// </summary>
        /// <param name="filename"></param>
        public UniversalLogModel(String filename)
        {
            // A null filename throws here, before any loading is attempted.
            this.Filename = filename.Clone() as String;
            // Must come before Reload: Reload clears Messages inside its try block, so a null
            // dictionary would throw there and only be logged.
            this.Messages = new Dictionary<String, List<UniversalLogMessage>>();
            this.Reload();
        }

        /// <summary>
        /// Reload log file into memory.
        /// </summary>
        public void Reload()
        {
            try
            {
                // Cleared first, so a failed load leaves no entries from an earlier load.
                this.Messages.Clear();
                XmlDocument doc = new XmlDocument();
                // With no resolver, XmlDocument does not fetch external resources such as DTDs
                // referenced by the file.
                doc.XmlResolver = null;
                doc.Load(this.Filename);
                XPathNavigator nav = doc.CreateNavigator();
                // Selects every element that is a direct child of the context element under the
                // ulog root.
                XPathNodeIterator it = nav.Select("/ulog/context/*");
                while (it.MoveNext())
                {
                }
            }
            catch (Exception ex)
            {
                // Parse, I/O and other errors are logged with an empty message and are not
                // rethrown.
                Log.Log__Exception(ex, "");
            }
        }
        #endregion // Initialisation & Loading
    }

} // LORVIVIO.UniversalLog namespace
