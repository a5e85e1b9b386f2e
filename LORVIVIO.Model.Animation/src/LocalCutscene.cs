using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Linq;
using LORVIVIO.Configuration;
using LORVIVIO.Pipeline.Core;

namespace LORVIVIO.Model.Animation
{
    /// <summary>
    /// A cutscene built from the branch's export data: a single exported part, or a concat list
    /// that joins several parts.
    /// </summary>
    [DataContract]
    public class LocalCutscene : Cutscene
    {
        #region Constants
        /// <summary>
        /// The cutscene export directory (holds a folder per part with its zips).
        /// </summary>
        private const string c_cutsceneDirectory = @"$(export)/anim/cutscene";
        #endregion // Constants

        #region Constructor(s)
        public LocalCutscene(String name, String friendlyName, String missionId, bool isConcat, bool hasBranch, String exportZipFilepath)
            : base(name, friendlyName, missionId, isConcat, hasBranch, exportZipFilepath)
        {
        }
        #endregion // Constructor(s)

        #region Static Controller Methods
        /// <summary>
        /// A cutscene made of one exported part.
        /// </summary>
        public static Cutscene CreateFromCutscenePart(CutscenePart part, String friendlyName, String missionId, bool hasBranch,
            String exportZipFilepath, IBranch branch, IContentTree contentTree)
        {
            LocalCutscene cutscene = new LocalCutscene(part.Name, friendlyName, missionId, false, hasBranch, exportZipFilepath);
            cutscene.Parts.Add(part);
            return cutscene;
        }

        /// <summary>
        /// A cutscene made of the parts a concat list names; null when the list names no parts.
        /// Each part's cut data is read from the part's folder under the branch's cuts assets.
        /// </summary>
        public static Cutscene CreateFromConcatsFile(String concatFilepath, String friendlyName, String missionId, bool hasBranch,
            IBranch branch, IContentTree contentTree)
        {
            XDocument doc = XDocument.Load(concatFilepath);
            String[] partFiles = doc.Root.Elements("parts").Elements("Item").Elements("filename")
                .Select(item => item.Value.Trim()).Where(item => item.Length > 0).ToArray();
            if (partFiles.Length == 0)
                return null;

            String name = Path.GetFileNameWithoutExtension(concatFilepath).ToLower();
            String exportZip = null;
            String cutsceneDirectory = branch.Environment.Subst(c_cutsceneDirectory);
            if (Directory.Exists(cutsceneDirectory))
            {
                exportZip = Directory.GetFiles(cutsceneDirectory, name + ".icd.zip", SearchOption.AllDirectories).FirstOrDefault();
            }

            LocalCutscene cutscene = new LocalCutscene(name, friendlyName, missionId, true, hasBranch, exportZip);
            foreach (String partFile in partFiles)
            {
                String partName = Path.GetFileName(Path.GetDirectoryName(partFile.Replace('\\', '/'))).ToLower();
                String dataFile = Path.Combine(branch.Assets, "cuts", partName, "data.cutxml");
                cutscene.Parts.Add(new CutscenePart(partName, dataFile));
            }
            return cutscene;
        }
        #endregion // Static Controller Methods
    } // LocalCutscene
}
