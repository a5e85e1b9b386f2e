using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using LORVIVIO.Configuration;

namespace CAT
{
    /// <summary>
    /// The approval file of the current project: one Cutscene element a cutscene, with its name and
    /// whether it is approved.
    /// </summary>
    public class CutInfo
    {
        #region Constants
        private const string APPROVAL_FILENAME = "CutsceneApproval.xml";
        private const string ROOT_ELEMENT = "Cutscenes";
        private const string CUT_ELEMENT = "Cutscene";
        private const string NAME_ATTRIBUTE = "name";
        private const string APPROVED_ATTRIBUTE = "approved";
        #endregion // Constants

        #region Properties
        /// <summary>
        /// The approval file: assets_ng/cuts/CutsceneApproval.xml under the current project's root.
        /// </summary>
        public static string ApprovalFilename
        {
            get { return Path.Combine(projectConfig.branch.Project.Root, "assets_ng", "cuts", APPROVAL_FILENAME); }
        }
        #endregion // Properties

        #region Public Methods
        /// <summary>
        /// Sets the approval state of the listed cutscenes from the approval file; a cutscene the
        /// file does not name is unapproved. A missing file leaves every cutscene unapproved.
        /// </summary>
        public void readApprovalFile(Dictionary<string, CutDef> cutList)
        {
            foreach (CutDef cut in cutList.Values)
                cut.isApproved = false;

            string filename = ApprovalFilename;
            if (!File.Exists(filename))
                return;

            XDocument doc = XDocument.Load(filename);
            foreach (XElement cut in doc.Root.Elements(CUT_ELEMENT))
            {
                string name = (string)cut.Attribute(NAME_ATTRIBUTE);
                if (name != null && cutList.ContainsKey(name))
                    cutList[name].isApproved = ((bool?)cut.Attribute(APPROVED_ATTRIBUTE)) ?? false;
            }
        }

        /// <summary>
        /// Writes the approval state of every listed cutscene, by name, to the approval file.
        /// </summary>
        public void saveApprovalFile(Dictionary<string, CutDef> cutList)
        {
            string filename = ApprovalFilename;
            Directory.CreateDirectory(Path.GetDirectoryName(filename));
            if (File.Exists(filename))
                File.SetAttributes(filename, File.GetAttributes(filename) & ~FileAttributes.ReadOnly);

            XDocument doc = new XDocument(new XElement(ROOT_ELEMENT,
                cutList.OrderBy(cut => cut.Key, StringComparer.OrdinalIgnoreCase).Select(cut =>
                    new XElement(CUT_ELEMENT,
                        new XAttribute(NAME_ATTRIBUTE, cut.Key),
                        new XAttribute(APPROVED_ATTRIBUTE, cut.Value.isApproved)))));
            doc.Save(filename);
        }
        #endregion // Public Methods
    }
}
