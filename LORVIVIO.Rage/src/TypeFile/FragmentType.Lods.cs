using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LORVIVIO.Rage.Entity;

namespace LORVIVIO.Rage.TypeFile
{
    /// <summary>
    /// LOD fabrication: a fragment built from one export per detail level.
    /// </summary>
    public partial class FragmentType
    {
        #region Member Data
        /// <summary>
        /// Source folder of the meshes of each level set through SetLodFromFragType.
        /// </summary>
        private Dictionary<LodLevel, String> m_lodSourceDirs;
        #endregion // Member Data

        #region Controller Methods
        /// <summary>
        /// Set one detail level of this fragment from the high detail level of another
        /// fragment (the export made for that level), whose meshes lie in lodDir. Below the
        /// high level, mesh names get the level name as prefix ("med_x.mesh") so the levels'
        /// meshes can sit side by side; SaveAllMeshes copies them under those names.
        /// </summary>
        public void SetLodFromFragType(FragmentType source, LodLevel level, String lodDir)
        {
            ILod sourceLod;
            if (!source.m_LodGroup.MainComponent.Lods.TryGetValue(LodLevel.High, out sourceLod))
                return;

            String prefix = (LodLevel.High == level) ? String.Empty : (LodGroup.LodLevelToName(level) + "_");
            Lod lod = new Lod(level, LodGroup.LodLevelToName(level), ((LodBase)sourceLod).Depth);
            Lod sourceAsLod = sourceLod as Lod;
            if (null != sourceAsLod)
                lod.Threshold = sourceAsLod.Threshold;
            ILod existing;
            if (m_LodGroup.MainComponent.Lods.TryGetValue(level, out existing) && existing is Lod)
                lod.Threshold = ((Lod)existing).Threshold;
            foreach (IModel model in sourceLod.Models.ToList())
                ((List<IModel>)lod.Models).Add(new Model(prefix + model.Name, model.BondIdx, model.BoneMask));

            m_LodGroup.MainComponent.Lods[level] = lod;
            if (null == m_lodSourceDirs)
                m_lodSourceDirs = new Dictionary<LodLevel, String>();
            m_lodSourceDirs[level] = lodDir;
        }

        /// <summary>
        /// Copy the mesh files of every level set through SetLodFromFragType into the
        /// destination folder, under the names this fragment's LODs give them.
        /// </summary>
        public bool SaveAllMeshes(String destinationDir)
        {
            if (null == m_lodSourceDirs)
                return (true);

            bool result = true;
            foreach (KeyValuePair<LodLevel, String> source in m_lodSourceDirs)
            {
                ILod lod;
                if (!m_LodGroup.MainComponent.Lods.TryGetValue(source.Key, out lod))
                    continue;
                String prefix = (LodLevel.High == source.Key) ? String.Empty : (LodGroup.LodLevelToName(source.Key) + "_");
                foreach (IModel model in lod.Models)
                {
                    String sourceName = model.Name.Substring(prefix.Length);
                    String sourceFile = Path.Combine(source.Value, sourceName);
                    if (!System.IO.File.Exists(sourceFile))
                    {
                        this.Log.ErrorCtx(LOG_CTX, "Mesh {0} of LOD level {1} does not exist.", sourceFile, source.Key);
                        result = false;
                        continue;
                    }
                    System.IO.File.Copy(sourceFile, Path.Combine(destinationDir, model.Name), true);
                }
            }
            return (result);
        }
        #endregion // Controller Methods
    } // FragmentType
} // LORVIVIO.Rage.TypeFile
