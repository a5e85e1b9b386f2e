using System;
using System.Collections;

namespace LORVIVIO.Pipeline.Animation.Cutscene.CutsceneConcatenation
{
    /// <summary>
    /// Holds a cut file path together with the list of animation paths that belong to it; the list
    /// starts empty, not null.
    /// </summary>
    class AnimConcatEntry
    {
        /// <summary>
        /// String for CutFile property 
        /// </summary>
        private string strCutFile = String.Empty;

        /// <summary>
        /// Cut file associated with anims (cutxml, cutlistff)
        /// </summary>
        public string CutFile
        {
            get { return strCutFile; }
            set { strCutFile = value; }
        }

        /// <summary>
        /// Array list of anim paths
        /// </summary>
        private ArrayList lstAnimFiles = new ArrayList();

        public ArrayList AnimFiles 
        {
            get { return lstAnimFiles; }
            set{ lstAnimFiles = value; }
        }

        /// <summary>
        /// Appends without checking for duplicates or empty paths, so the same animation can be
        /// listed twice.
        /// </summary>
        public void AddAnim( string strAnimPath )
        {
            lstAnimFiles.Add( strAnimPath );
        }
    }
}
