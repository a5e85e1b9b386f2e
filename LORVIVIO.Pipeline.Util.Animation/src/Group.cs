using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Linq;

namespace LORVIVIO.Pipeline.Util.Animation
{
    /// <summary>
    /// Collection of clip groups
    /// </summary>
    public class GroupCollection : IEnumerable<Group>
    {
        #region Methods

        /// <summary>
        /// Check whether the clip group is part of this collection
        /// </summary>
        public bool Contains(ref Group inClipGroup)
        {
            foreach (Group clipGroup in _Items)
            {
                // Groups are identified by the additive flag, compression template and skeleton
                // file; the clip lists are not compared.
                if ((clipGroup.Additive == inClipGroup.Additive) && 
                    (clipGroup.CompressionTemplate == inClipGroup.CompressionTemplate) && 
                    (clipGroup.SkeletonFile == inClipGroup.SkeletonFile))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Adds a clip group to this collection, checking to ensure it is unique before adding
        /// </summary>
        public bool AddIfUnique(ref Group inClipGroup)
        {
            // Keeps at most one group per key, and returns false without merging when the key is
            // already present.
            if (!this.Contains(inClipGroup))
            {
                _Items.Add(inClipGroup);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Adds a group to the collection, or merges it with the first identical clip group if it already exists
        /// </summary>
        public void AddOrMerge(ref Group inClipGroup)
        {
            bool found = false;
            foreach (Group clipGroup in _Items)
            {
                // Every existing group with the same key gets the incoming clips, and the incoming
                // group itself is only added when none match.
                if ((clipGroup.Additive == inClipGroup.Additive) && 
                    (clipGroup.CompressionTemplate == inClipGroup.CompressionTemplate) && 
                    (clipGroup.SkeletonFile == inClipGroup.SkeletonFile))
                {
                    // Duplicate clip paths are not removed.
                    clipGroup.ClipFiles.AddRange(inClipGroup.ClipFiles);
                    found = true;
                }
            }

            if (!found)
            {
                _Items.Add(inClipGroup);
            }
        }

        #endregion // Methods

        #region IEnumerable<Group> Interface Implmentation

        /// <summary>
        /// Return a generic enumerator for this clip list
        /// </summary>
        public IEnumerator<Group> GetEnumerator()
        {
            return _Items.GetEnumerator();
        }

        /// <summary>
        /// Return a non generic enumerator for this clip list
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return (this.GetEnumerator());
        }

        #endregion // IEnumerable<Group> Interface Implmentation

        #region Private Data

        /// <summary>
        /// Internal items list
        /// </summary>
        private List<Group> _Items = new List<Group>();

        #endregion // Private Data
    } // GroupCollection

    /// <summary>
    /// Group of clip files sharing compression template, skeleton and additive flag
    /// </summary>
    public class Group
    {
        #region Constructors

        /// <summary>
        /// Default constructor
        /// </summary>
        public Group()
        {
            // The other settings start as null or false until set.
            _ClipFiles = new List<string>();
        }
        #endregion // Constructors
        
        #region Properties

        /// <summary>
        /// Clip files belonging to this group
        /// </summary>
        private List<string> _ClipFiles;

        /// <summary>
        /// Compression template to be applied to this group
        /// </summary>
        private string _CompressionTemplate;

        /// <summary>
        /// Skeleton file for this group
        /// </summary>
        private string _SkeletonFile;

        /// <summary>
        /// Additive flag
        /// </summary>
        private bool _Additive;

        /// <summary>
        /// Clip files belonging to this group
        /// </summary>
        public List<string> ClipFiles
        {
            get { return _ClipFiles; }
            set { _ClipFiles = value; }
        }
        
        /// <summary>
        /// Compression template to be applied to this group
        /// </summary>
        public string CompressionTemplate
        {
            get { return _CompressionTemplate; }
            set { _CompressionTemplate = value; }
        }

        /// <summary>
        /// Skeleton file for this group
        /// </summary>
        public string SkeletonFile
        {
            get { return _SkeletonFile; }
            set { _SkeletonFile = value; }
        }

        /// <summary>
        /// Additive flag
        /// </summary>
        public bool Additive
        {
            get { return _Additive; }
            set { _Additive = value; }
        }
        #endregion // Properties

        #region Methods

        public void WriteClipList(string outputDir)
        {
            string cliplistName = String.Format("{0}@{1}@{2}.cliplist",
                Path.GetFileNameWithoutExtension(_CompressionTemplate),
                Path.GetFileNameWithoutExtension(_SkeletonFile),
                Path.GetFileNameWithoutExtension(_Additive ? "1" : "0"));
            // An existing file with the same name is overwritten.
            string cliplistPath = Path.Combine(outputDir, cliplistName);

            using (StreamWriter sw = new StreamWriter(cliplistPath))
            {
                foreach (string clip in _ClipFiles)
                {
                    sw.WriteLine(clip);
                }
            }
        }

        #endregion // Methods
    } // Group
} // LORVIVIO.Pipeline.Util.Animation
