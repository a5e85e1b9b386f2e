/*
 * Describes one collision-processing step: an Operation, an optional config filename and the
 * output asset. Config filenames pass through the branch environment's Subst both when built in
 * code and when read from XML. ToXElement writes the three values as child elements under a name
 * chosen by the caller.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using LORVIVIO.Configuration;

namespace LORVIVIO.Pipeline.Services.CollisionProcessor
{
    public class CollisionProcessorTask
    {
        #region Constants
        private static readonly String CONFIG_OP = "Operation";
        private static readonly String CONFIG_OUTPUT = "Output";
        private static readonly String CONFIG_FILENAME = "ConfigFilename";
        #endregion // Constants

        #region Properties
        /// <summary>
        /// CollisionProcessorTask operation; enum.
        /// </summary>
        public Operation Operation { get; private set; }

        /// <summary>
        /// Input filename for the operation; can be null.
        /// </summary>
        public String ConfigFilename { get; private set; }
        
        /// <summary>
        /// Output asset for the operation.
        /// </summary>
        public String OutputAsset { get; private set; }
        #endregion // Properties

        #region Constructors
        /// <summary>
        /// Construct a new instance.
        /// </summary>
        public CollisionProcessorTask(IBranch branch, Operation op, String configFilename, String outputAsset)
        {
            this.Operation = op;
            // The filename is expanded once here, so ConfigFilename holds the substituted path
            // rather than the text passed in.
            this.ConfigFilename = branch.Environment.Subst(configFilename);
            this.OutputAsset = outputAsset;
        }

        /// <summary>
        /// Construct a new instance from XML.
        /// </summary>
        /// <param name="xmlTaskElem"></param>
        public CollisionProcessorTask(IBranch branch, XElement xmlTaskElem)
        {
            Operation op;
            // The Operation element is required; if its text does not parse, Operation keeps the
            // enum default of 0, which is Png.
            if (Enum.TryParse(xmlTaskElem.Element(CONFIG_OP).Value, out op))
                this.Operation = op;
            // ConfigFilename stays null when the element is absent.
            if (null != xmlTaskElem.Element(CONFIG_FILENAME))
                this.ConfigFilename = branch.Environment.Subst(xmlTaskElem.Element(CONFIG_FILENAME).Value);
            // The Output element is required; if it is missing, the code throws
            // NullReferenceException.
            this.OutputAsset = xmlTaskElem.Element(CONFIG_OUTPUT).Value;
        }
        #endregion // Constructors

        #region Controller Methods
        public XElement ToXElement(String name)
        {
            // A null ConfigFilename is written as an empty element, so reading it back passes an
            // empty string through Subst instead of leaving null.
            return (new XElement(name,
                new XElement(CONFIG_OP, this.Operation),
                new XElement(CONFIG_FILENAME, this.ConfigFilename),
                new XElement(CONFIG_OUTPUT, this.OutputAsset)));
        }
        #endregion // Controller Methods
    }

} // LORVIVIO.Pipeline.Services.CollisionProcessor
