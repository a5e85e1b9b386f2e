/*
 * Names the output of a bounds-processing task, the directory it goes to and an optional manifest
 * additions pathname, and writes them as an Output element.
 */
using System;
using System.Xml.Linq;

namespace LORVIVIO.Pipeline.Services.BoundsProcessor
{
    public class BoundsProcessorOutput
    {
        #region Properties
        public String Name { get; private set; }
        public String Directory { get; private set; }
        public String ManifestAdditionsPathname { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        public BoundsProcessorOutput(String name, String directory, 
            String manifestAdditionsPathname)
        {
            this.Name = name;
            this.Directory = directory;
            this.ManifestAdditionsPathname = manifestAdditionsPathname;
        }
        #endregion // Constructor(s)

        #region Controller Methods
        public XElement ToXElement()
        {
            // All three attributes are always written, even when empty; XAttribute throws if any
            // value is null, and the reader treats a missing manifest_additions as an empty
            // string.
            return (new XElement("Output",
                new XAttribute("name", this.Name),
                new XAttribute("directory", this.Directory),
                new XAttribute("manifest_additions", this.ManifestAdditionsPathname)));
        }
        #endregion // Controller Methods
    }

} // LORVIVIO.Pipeline.Services.BoundsProcessor
