/*
 * Describes one named combine job that merges a set of inputs into one output. It is serialised as
 * a Task element with a Name attribute, zero or more Input children and one Output child. Each
 * child is parsed and written by AssetCombineInput and AssetCombineOutput, so the two directions
 * mirror each other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace LORVIVIO.Pipeline.Services.AssetCombine
{
    public class AssetCombineTask
    {
        /// <summary> The xml name attribute name. </summary>
        private const string nameAttributeName_ = "Name";

        /// <summary> The input tag name. </summary>
        private const string inputElementName_ = "Input";

        /// <summary> The output tag name. </summary>
        private const string outputElementName_ = "Output";
        
        public AssetCombineTask(XElement element)
        {
            this.Name = element.Attribute(nameAttributeName_).Value;
            // The inputs are copied into an array, so later enumeration does not re-read the XML.
            // With no Input elements, the array is empty.
            this.Inputs = element.Elements(inputElementName_).Select(elem => new AssetCombineInput(elem)).ToArray();
            // Only the first Output child is used; any further ones are ignored.
            this.Output = new AssetCombineOutput(element.Element(outputElementName_));
        }

        public AssetCombineTask(string name, IEnumerable<AssetCombineInput> inputs, AssetCombineOutput output)
        {
            this.Name = name;
            this.Inputs = inputs.ToArray();
            this.Output = output;
        }

        public string Name { get; private set; }
        public IEnumerable<AssetCombineInput> Inputs { get; private set; }
        public AssetCombineOutput Output { get; private set; }

        public XElement ToXElement()
        {
            // Input elements are written before the Output element. The constructor finds children
            // by name, not position, so order does not affect loading.
            return new XElement("Task", new XAttribute(nameAttributeName_, this.Name),
                this.Inputs.Select(input => input.ToXElement()),
                this.Output.ToXElement());
        }
    }
}
