/*
 * Holds the settings for one branch integration: a branch spec name, default resolve options,
 * per-regex resolve options and a list of integrator executables. Instances are built directly, or
 * from XML through the XElement constructor, which calls Deserialise. Serialise writes the element
 * and attribute names that Deserialise reads, so an instance can round-trip through an Integration
 * element. Null or empty collections are left out of the XML and come back as empty collections
 * rather than null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Runtime.Serialization;
using LORVIVIO.Base.Logging;

namespace LORVIVIO.SourceControl.Perforce
{

    /// <summary>
    /// Branch integration data
    /// </summary>
    [DataContract(Namespace = "")]
    public class Integration
    {
        #region Private Members
        /// <summary>
        /// These start null under the parameterless constructor; the dictionary and list are
        /// non-null after a successful Deserialise.
        /// </summary>
        private String _branchSpec;
        private String _p4ResolveOptions;
        private IDictionary<String, String> _p4RegexResolveOptions;
        private IEnumerable<String> _integratorExecutables;
        #endregion // Private Members

        #region Properties
        /// <summary>
        /// P4 Branch specification name
        /// </summary>
        [DataMember]
        public String BranchSpec
        {
            get { return _branchSpec; }
            set { _branchSpec = value; }
        }

        /// <summary>
        /// P4 Resolve options
        /// </summary>
        [DataMember]
        public String P4ResolveOptions
        {
            get { return _p4ResolveOptions; }
            set { _p4ResolveOptions = value; }
        }

        /// <summary>
        /// Regexes and the P4 resolve option to use if it matches
        /// </summary>
        [DataMember]
        public IDictionary<String, String> P4RegexResolveOptions
        {
            get { return _p4RegexResolveOptions; }
            set { _p4RegexResolveOptions = value; }
        }

        /// <summary>
        /// Integrator executables for processing of branched files
        /// </summary>
        [DataMember]
        public IEnumerable<String> IntegratorExecutables
        {
            get { return _integratorExecutables; }
            set { _integratorExecutables = value; }
        }
        #endregion // Properties

        #region Constructor(s)
        public Integration()
        {
        }

        /// <summary>
        /// The bool from Deserialise is discarded, so bad XML leaves a partly filled object and the
        /// error is only logged.
        /// </summary>
        public Integration(XElement elem)
        {
            Deserialise(elem);
        }

        /// <summary>
        /// Resolve options default to -am, and the collections default to null, which ToString and
        /// Serialise both check for.
        /// </summary>
        public Integration(String branchSpec, String p4ResolveOptions = "-am",
            IDictionary<String, String> p4RegexResolveOptions = null,
            IEnumerable<String> integratorExecutables = null)
        {
            this.BranchSpec = branchSpec;
            this.P4ResolveOptions = p4ResolveOptions;
            this.P4RegexResolveOptions = p4RegexResolveOptions;
            this.IntegratorExecutables = integratorExecutables;
        }
        #endregion // Constructor(s)

        /// <summary>
        /// ToString Override
        /// </summary>
        /// <returns></returns>
        public override String ToString()
        {
            // Starts with the branch spec and resolve options, e.g. a spec of main with -am gives
            // "main (-am)".
            StringBuilder sb = new StringBuilder(String.Format("{0} ({1})", BranchSpec, P4ResolveOptions));
            if (null != this.P4RegexResolveOptions && this.P4RegexResolveOptions.Any())
                sb.AppendLine(String.Format("{0} : {1} special cases", sb, this.P4RegexResolveOptions.Count()));
            // Each executable is appended on its own line.
            if (null != this.IntegratorExecutables)
            {
                foreach (String exe in IntegratorExecutables)
                    sb.AppendLine(String.Format("Integrator Executable : {0}", exe));
            }

            return (sb.ToString());
        }

        #region Serialisation Methods
        /// <summary>
        /// Serialise to an XElement.
        /// </summary>
        /// <returns></returns>
        public XElement Serialise()
        {
            // Both values must be set before calling, since XAttribute throws
            // ArgumentNullException for a null value.
            XElement elem = new XElement("Integration",
                new XAttribute("BranchSpec", this.BranchSpec),
                new XAttribute("P4ResolveOptions", this.P4ResolveOptions));
            // Null and empty dictionaries are treated alike and produce no P4RegexResolveOptions
            // element.
            if ((null != this.P4RegexResolveOptions) && (this.P4RegexResolveOptions.Any()))
            {
                XElement q4RegexResolveOptionsElem = new XElement("P4RegexResolveOptions");
                foreach (var pair in this.P4RegexResolveOptions)
                {
                    String regex = pair.Key;
                    String p4Options = pair.Value;
                    // Each pair becomes one element with the regex and its option as attributes,
                    // the shape Deserialise looks for.
                    XElement q4RegexResolveOptionElem = new XElement("P4RegexResolveOption",
                        new XAttribute("Regex", regex),
                        new XAttribute("P4ResolveOption", p4Options));
                    q4RegexResolveOptionsElem.Add(q4RegexResolveOptionElem);
                }
                elem.Add(q4RegexResolveOptionsElem);
            }
            if ((null != this.IntegratorExecutables) && (this.IntegratorExecutables.Any()))
            {
                XElement integratorExecutablesElem = new XElement("IntegratorExecutables");
                foreach (String exe in this.IntegratorExecutables)
                {
                    // Each executable path is stored as element text rather than as an attribute.
                    integratorExecutablesElem.Add(new XElement("IntegratorExecutable",
                        exe));
                }
                elem.Add(integratorExecutablesElem);
            }
            return (elem);
        }

        /// <summary>
        /// Deserialise from an XElement.
        /// </summary>
        /// <param name="xmlElem"></param>
        public bool Deserialise(XElement xmlElem)
        {
            try
            {
                // A missing BranchSpec or P4ResolveOptions attribute makes Attribute return null,
                // so reading Value throws and the catch returns false; fields assigned before the
                // failure keep their new values.
                this.BranchSpec = xmlElem.Attribute("BranchSpec").Value;
                this.P4ResolveOptions = xmlElem.Attribute("P4ResolveOptions").Value;
                // The dictionary is replaced, not merged, so earlier regex options are dropped; a
                // repeated Regex value makes Add throw, which also ends in false.
                this.P4RegexResolveOptions = new Dictionary<String, String>();
                // The path is relative to this element, so only direct P4RegexResolveOptions
                // children are read.
                IEnumerable<XElement> p4RegexOptionElem = xmlElem.XPathSelectElements("P4RegexResolveOptions/P4RegexResolveOption");
                foreach (XElement elem in p4RegexOptionElem)
                {
                    XAttribute regexAttr = elem.Attributes("Regex").FirstOrDefault();
                    XAttribute p4ResolveOptAttr = elem.Attributes("P4ResolveOption").FirstOrDefault();
                    // Entries lacking either attribute are skipped without error.
                    if ((null != regexAttr) && (null != p4ResolveOptAttr))
                        this.P4RegexResolveOptions.Add(regexAttr.Value, p4ResolveOptAttr.Value);
                }

                // A fresh list means an element with no executables yields an empty collection
                // rather than null.
                ICollection<String> integratorExecutables = new List<String>();
                IEnumerable<XElement> integratorExecutableElems = xmlElem.XPathSelectElements("IntegratorExecutables/IntegratorExecutable");
                foreach (XElement elem in integratorExecutableElems)
                {
                    integratorExecutables.Add(elem.Value);
                }
                this.IntegratorExecutables = integratorExecutables;
            }
            catch (Exception ex)
            {
                // Errors are logged and reported through the return value instead of being
                // rethrown.
                Log.Log__Exception(ex, "Error deserialising Integration");
                return (false);
            }
            return (true);
        }
        #endregion // Serialisation Methods
    }

} // LORVIVIO.SourceControl.Perforce namespace
