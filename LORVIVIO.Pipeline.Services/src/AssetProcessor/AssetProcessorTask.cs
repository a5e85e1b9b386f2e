/*
 * Holds one asset-processing step: an Operation value plus the URIs it applies to. A task is built
 * either directly or from an XML element whose name attribute is parsed into the Operation enum.
 * Both XML constructors share AssetProcessorSetup, which throws rather than leave the operation
 * unset. ToXElement writes the task as XML and ToString renders it as readable text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace LORVIVIO.Pipeline.Services.AssetProcessor
{
    public class AssetProcessorTask
    {
        #region Constants
        private const String CONFIG_OP = "Operation";
        private const String OperationNameAttribute = "name";
        #endregion // Constants

        #region Properties
        public Operation Operation { get; private set; }
        public IEnumerable<Uri> Elements { get; private set; }
        #endregion // Properties

        #region "Constructor"

        public AssetProcessorTask(Operation operation, IEnumerable<Uri> elements = null)
        {
            Operation = operation;
            // A null list becomes an empty array, so ToXElement and ToString can enumerate
            // Elements without a null check.
            Elements = (elements ?? new Uri[] {});
        }

        public AssetProcessorTask(XElement operation)
        {
            AssetProcessorSetup(operation, new Uri[] { });
        }

        public AssetProcessorTask(XElement operation, IEnumerable<Uri> elements)
        {
            AssetProcessorSetup(operation, elements);
        }

        #endregion // "Constructor"
        
        #region Private Helper Methods
        private void AssetProcessorSetup(XElement operationElement, IEnumerable<Uri> elements)
        {
            // The name attribute is required; if it is absent, Attribute returns null and reading
            // Value throws NullReferenceException before any parsing happens.
            String attributeStr = operationElement.Attribute(OperationNameAttribute).Value;
            Operation operation;
            // Enum.TryParse is case-sensitive and also accepts numeric strings; any text it cannot
            // parse takes the exception branch.
            if (Enum.TryParse(attributeStr, out operation))
                Operation = operation;
            else
                throw new ArgumentException("Invalid value for attribute {0}. Check the AssetProcessorConfig file.", OperationNameAttribute);

            // Elements is stored as passed, without the null replacement the first constructor
            // applies.
            Elements = elements;
        }
        #endregion // Private Helper Methods

        #region "Methods"
        public XElement ToXElement()
        {
            // Produces an Operation element with a name attribute and an Elements child holding
            // one Element per URI; with no URIs, Elements is empty.
            return (new XElement(CONFIG_OP, new XAttribute(OperationNameAttribute, Operation.ToString()),
                new XElement("Elements", Elements.Select(e => new XElement("Element", e.ToString())))));
        }

        public override string ToString()
        {
            StringBuilder strBuilder = new StringBuilder();
            // For two URIs the result is this header followed by each URI on its own tab-indented
            // line.
            strBuilder.AppendFormat("Operation: {0}, on elements:", Operation);
            foreach (Uri uri in Elements)
                strBuilder.AppendFormat("\n\t{0}", uri);
            return strBuilder.ToString();
        }
        #endregion // "Methods"
    }

} // LORVIVIO.Pipeline.Services.AssetProcessor
