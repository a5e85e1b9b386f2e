/*
 * Describes one scene input to a bounds-processing task: the scene XML and scene type, plus an
 * optional bounds file, input directory, drawable list and extra imap files. Instances are created
 * in code or by BoundsProcessorTask while it reads a task element. ToXElement writes the matching
 * Input element back out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace LORVIVIO.Pipeline.Services.BoundsProcessor
{
    public class BoundsProcessorInput
    {
        #region Properties
        public String SceneXmlPathname { get; private set; }
        public String SceneType { get; private set; }

        /// <summary>
        /// Original .bnd bounds file from export (or empty).
        /// </summary>
        public String BoundsPathname { get; private set; }

        /// <summary>
        /// Input directory if already on disk as part of parallel workflow. Empty otherwise.
        /// </summary>
        public String InputDir { get; private set; }

        /// <summary>
        /// Drawable list (built for container semantic type conversions) or empty.
        /// </summary>
        public String DrawableList { get; private set; }

        /// <summary>
        /// Additional .imap export data pathnames.
        /// </summary>
        public IEnumerable<String> AdditionalImaps { get; private set; }
        #endregion // Properties
        
        #region Constructor(s)
        public BoundsProcessorInput(
            String sceneXmlPathname, String sceneType, 
            String boundsPathname, String inputDir, String drawableList,
            IEnumerable<String> additionalImaps)
        {
            // Values are stored as given; the XML reader in BoundsProcessorTask passes
            // String.Empty, never null, for absent optional attributes.
            this.SceneXmlPathname = sceneXmlPathname;
            this.SceneType = sceneType;
            this.BoundsPathname = boundsPathname;
            this.DrawableList = drawableList;
            this.InputDir = inputDir;
            this.AdditionalImaps = additionalImaps;
        }
        #endregion // Constructor(s)

        #region Controller Methods
        public XElement ToXElement()
        {
            // scenexml and scenetype are always written; XAttribute throws ArgumentNullException
            // if either value is null.
            XElement xmlInput = new XElement("Input",
                new XAttribute("scenexml", this.SceneXmlPathname),
                new XAttribute("scenetype", this.SceneType));

            // Optional attributes are written only when non-empty, and the reader turns a missing
            // attribute into String.Empty, so an empty value survives a save and reload.
            if (!String.IsNullOrEmpty(this.BoundsPathname))
                xmlInput.Add(new XAttribute("bounds", this.BoundsPathname));
            if (!String.IsNullOrEmpty(this.InputDir))
                xmlInput.Add(new XAttribute("inputDir", this.InputDir));
            if (!String.IsNullOrEmpty(this.DrawableList))
                xmlInput.Add(new XAttribute("drawableList", this.DrawableList));
            // A null AdditionalImaps writes no AdditionalImap children, and reading that element
            // back gives an empty sequence rather than null; each file becomes its own child
            // element with a file attribute.
            if (null != this.AdditionalImaps)
            {
                foreach (String additionImap in this.AdditionalImaps)
                    xmlInput.Add(new XElement("AdditionalImap",
                        new XAttribute("file", additionImap)));
            }

            return (xmlInput);
        }
        #endregion // Controller Methods
    }

} // LORVIVIO.Pipeline.Services.BoundsProcessor
