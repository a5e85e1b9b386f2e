/*
 * Turns one streaming memory XML item into a module name plus a dictionary of per-category virtual
 * and physical memory figures, keyed by category name. The XML constructor reads moduleName, then
 * walks the categories/Item elements, builds a StreamingMemoryStat for each and adds it under its
 * name. The parameterless constructor only creates the empty dictionary.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace LORVIVIO.Model.Statistics.Captures
{
    [System.Runtime.Serialization.DataContract]
    public class StreamingMemoryResult
    {
        #region Properties
        [System.Runtime.Serialization.DataMember]
        public string ModuleName { get; set; }

        [System.Runtime.Serialization.DataMember]
        public IDictionary<string, StreamingMemoryStat> Categories { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        public StreamingMemoryResult()
        {
            this.Categories = new Dictionary<string, StreamingMemoryStat>();
        }

        public StreamingMemoryResult(XElement element)
        {
            XElement moduleNameElement = element.Element("moduleName");
            if (moduleNameElement != null)
            {
                this.ModuleName = moduleNameElement.Value;
            }

            // The dictionary is created even when there is no categories element, so Categories is
            // never null after either constructor.
            this.Categories = new Dictionary<string, StreamingMemoryStat>();
            if (element.Element("categories") != null)
            {
                foreach (XElement categoryItemElement in element.Element("categories").Elements("Item"))
                {
                    // The moduleNameElement variable is reused here to hold each item's
                    // categoryName child. An item without that child is skipped entirely.
                    moduleNameElement = categoryItemElement.Element("categoryName");
                    if (moduleNameElement != null)
                    {
                        string categoryName = moduleNameElement.Value;
                        uint virtualMemory = 0;
                        uint physicalMemory = 0;

                        XElement virtualElement = categoryItemElement.Element("virtualMemory");
                        if (virtualElement != null && virtualElement.Attribute("value") != null)
                        {
                            virtualMemory = uint.Parse(virtualElement.Attribute("value").Value);
                        }

                        XElement physicalElement = categoryItemElement.Element("physicalMemory");
                        if (physicalElement != null && physicalElement.Attribute("value") != null)
                        {
                            physicalMemory = uint.Parse(physicalElement.Attribute("value").Value);
                        }

                        // Dictionary.Add throws ArgumentException when two items share a category
                        // name, which ends the whole constructor. A missing memory figure is
                        // stored as 0.
                        this.Categories.Add(categoryName, new StreamingMemoryStat(categoryName, virtualMemory, physicalMemory));
                    }
                }
            }
        }
        #endregion // Constructor(s)
    } // StreamingMemoryResult
}
