/*
 * Groups the inputs and the single output of one bounds-processing job. The XML constructor reads
 * every Input child into a BoundsProcessorInput and the required Output child into a
 * BoundsProcessorOutput, filling absent optional attributes with empty strings. ToXElement
 * reverses this, writing the inputs first and the output last inside a Task element.
 * BoundsProcessorConfig uses both directions when loading and saving.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;

namespace LORVIVIO.Pipeline.Services.BoundsProcessor
{
    public class BoundsProcessorTask
    {
        #region Properties
        public IEnumerable<BoundsProcessorInput> Inputs
        {
            get { return inputs_; }
        }
        public BoundsProcessorOutput Output { get; private set; }
        #endregion // Properties
        #region Private Data
        private List<BoundsProcessorInput> inputs_;
        #endregion // Private Data

        #region Constructor(s)
        /// <summary>
        /// Construct an BoundsProcessorTask from an XML element.
        /// </summary>
        /// <param name="taskElement"></param>
        public BoundsProcessorTask(XElement taskElement)
        {
            this.inputs_ = new List<BoundsProcessorInput>();
            // A task element with no Input children gives an empty input list without error.
            foreach (XElement xmlInput in taskElement.Elements("Input"))
            {
                // scenexml and scenetype are required; a missing one makes Attribute return null
                // and Value throw NullReferenceException.
                String sceneXmlPathname = xmlInput.Attribute("scenexml").Value;
                String sceneType = xmlInput.Attribute("scenetype").Value;
                XAttribute xBounds = xmlInput.Attribute("bounds");
                XAttribute xInputDir = xmlInput.Attribute("inputDir");
                XAttribute xDrawableList = xmlInput.Attribute("drawableList");
                // This query is deferred: it runs each time AdditionalImaps is enumerated, reading
                // the XML element as it is at that moment, and an AdditionalImap without a file
                // attribute throws only then.
                IEnumerable<String> additionalImaps = from xmlAdditionalImap in xmlInput.XPathSelectElements("AdditionalImap")
                                                      select xmlAdditionalImap.Attribute("file").Value;

                String boundsPathname = String.Empty;
                if (null != xBounds)
                    boundsPathname = xBounds.Value;

                String drawableList = String.Empty;
                if (null != xDrawableList)
                    drawableList = xDrawableList.Value;

                String inputDir = String.Empty;
                if (null != xInputDir)
                    inputDir = xInputDir.Value;

                this.inputs_.Add(new BoundsProcessorInput(sceneXmlPathname, sceneType,
                    boundsPathname, inputDir, drawableList, additionalImaps));
            }
            // The Output element and its name and directory attributes are required; if any of
            // them is missing, the code throws NullReferenceException.
            XElement xmlOutput = taskElement.Element("Output");
            String name = xmlOutput.Attribute("name").Value;
            String directory = xmlOutput.Attribute("directory").Value;

            String manifestAdditions = "";
            if (xmlOutput.Attribute("manifest_additions") != null)
                manifestAdditions = xmlOutput.Attribute("manifest_additions").Value;

            this.Output = new BoundsProcessorOutput(name, directory, manifestAdditions);
        }

        public BoundsProcessorTask(IEnumerable<BoundsProcessorInput> inputs, 
            BoundsProcessorOutput output)
        {
            // Inputs are copied, so the task does not follow later changes to the caller's
            // sequence.
            this.inputs_ = new List<BoundsProcessorInput>(inputs);
            this.Output = output;
        }
        #endregion // Constructor(s)

        #region Controller Methods
        public XElement ToXElement()
        {
            // The query passed as content is enumerated while the element is built, so the Input
            // elements are fixed here and Output is appended after them.
            XElement xmlTask = new XElement("Task",
                from input in this.inputs_
                select input.ToXElement()
            );
            xmlTask.Add(this.Output.ToXElement());
            return (xmlTask);
        }
        #endregion
    }

} // LORVIVIO.Pipeline.Services.BoundsProcessor
