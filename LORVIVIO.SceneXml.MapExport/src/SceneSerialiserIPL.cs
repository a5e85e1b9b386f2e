using System;
using System.IO;
using System.Collections.Generic;
using System.Xml.Linq;
using LORVIVIO.Configuration;
using LORVIVIO.SceneXml.MapExport.Util;

namespace LORVIVIO.SceneXml.MapExport
{
    /// <summary>
    /// Multiple Scene Serialiser Base
    /// </summary>
    public abstract class MultipleSceneSerialiserMap : IMultipleSceneSerialiser
    {
        /// <summary>
        /// Stream / Branch
        /// </summary>
        public IBranch Branch { get; private set; }

        /// <summary>
        /// Serialised Scenes
        /// </summary>
        public Scene[] Scenes { get; protected set; }

        /// <summary>
        /// Constructor, specifying the branch and scenes to use.
        /// </summary>
        public MultipleSceneSerialiserMap(IBranch branch, Scene[] scenes)
        {
            // The scenes array is copied, so later changes to the caller's array do not alter
            // Scenes; the Scene objects themselves are shared. A null array throws here.
            Branch = branch;
            Scenes = new Scene[scenes.Length];
            scenes.CopyTo(Scenes, 0);
        }

        /// <summary>
        /// Main public interface for serialising a XML SceneXml document out.
        /// </summary>
        public abstract bool Write(string filename);

        /// <summary>
        /// Main public interface for serialising a XML SceneXml document out.
        /// </summary>
        public abstract bool Write(string filename, Dictionary<string, object> options);

        /// <summary>
        /// Write manifest data into the specified document.
        /// </summary>
        public abstract bool WriteManifestData(XDocument xmlDoc);
    }

    /// <summary>
    /// Ipl scene serialiser used by all maps
    /// </summary>
    public abstract class SceneSerialiserIPLBase : MultipleSceneSerialiserMap
    {
        #region Properties

        public string BuildDir 
        { 
            get { return m_sBuildDir; }
            private set{m_sBuildDir=value;}
        }

        public string IPLStreamDir 
        { 
            get { return m_sIPLStreamDir; }
            private set{m_sIPLStreamDir = value;}
        }

        public bool SingleFile
        {
            get { return m_bSingleFile; }
            private set { m_bSingleFile = value; }
        }

        /// <summary>
        /// Block names are set only by derived classes, presumably from CacheBlocks; until then
        /// they are null.
        /// </summary>
        public string[] BlockNames
        {
            get { return m_BlockNames; }
            protected set { m_BlockNames = value; }
        }

        /// <summary>
        /// Null when the build directory did not exist at construction time, so callers must check
        /// before reading IDE data.
        /// </summary>
        public IDEReaderBasic IDEData
        {
            get { return m_IDEData; }
            private set { m_IDEData = value; }
        }

        public abstract int Version { get; }

        #endregion //Properties

        #region MemberData

        string m_sBuildDir;
        string m_sIPLStreamDir;
        bool m_bSingleFile;
        string[] m_BlockNames;
        IDEReaderBasic m_IDEData;
        #endregion

        #region Public Methods

        /// <summary>
        /// constructor
        /// </summary>
        public SceneSerialiserIPLBase(IBranch branch, Scene[] scenes, string iplstream, string builddir, bool single)
            : base(branch, scenes)
        {
            BuildDir = builddir;
            IPLStreamDir = iplstream;

            // The build directory is read only if it already exists; it is never created here.
            if (System.IO.Directory.Exists(BuildDir))
                IDEData = new IDEReaderBasic(BuildDir);
            
            SingleFile = single;
        }

        /// <summary>
        /// Derived classes fill BlockNames here; the base constructor never calls it.
        /// </summary>
        protected abstract void CacheBlocks();
        #endregion
    }

} // LORVIVIO.SceneXml.MapExport namespace
