using System;
using System.Collections;

namespace LORVIVIO.Pipeline.Animation.Cutscene.CutsceneConcatenation
{
    /// <summary>
    /// Pairs a clip name with the paths of clip files; both start empty, so a fresh entry never
    /// returns null.
    /// </summary>
    class ClipEntry
    {
        /// <summary>
        /// Clip name (clip to export)
        /// </summary>
        private string strClipName = String.Empty;

        /// <summary>
        /// Clip name (clip to export)
        /// </summary>
        public string ClipName
        {
            get { return strClipName; }
            set { strClipName = value; }
        }

        /// <summary>
        /// Array list of clip paths
        /// </summary>
        private ArrayList lstClipFiles = new ArrayList();

        public ArrayList ClipFiles
        {
            get { return lstClipFiles; }
            set { lstClipFiles = value; }
        }

        /// <summary>
        /// Appends as given; duplicate or empty paths are kept in the list.
        /// </summary>
        public void AddClip(string strClipPath)
        {
            lstClipFiles.Add(strClipPath);
        }
    }
}
