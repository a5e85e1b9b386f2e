using System;
using System.Collections.Generic;
using LORVIVIO.Configuration;

namespace LORVIVIO.SceneXml.MapExport
{

    /// <summary>
    /// Scene Serialiser Interface; used by map export to serialise scene data into
    /// performance file.
    /// </summary>
    public abstract class SceneSerialiserMap : ISceneSerialiser
    {
        #region Properties

        /// <summary>
        /// Branch.
        /// </summary>
        public IBranch Branch
        {
            get;
            private set;
        }

        /// <summary>
        /// Scene
        /// </summary>
        public Scene Scene
        {
            get;
            protected set;
        }
        #endregion

        #region Constructor(s)
        /// <summary>
        /// Stores the branch and a single scene; derived classes can replace Scene through its
        /// protected setter.
        /// </summary>
        public SceneSerialiserMap(IBranch branch, Scene scene)
        {
            this.Branch = branch;
            this.Scene = scene;
        }
        #endregion // Constructor(s)

        #region Methods

        /// <summary>
        /// Write map data to specified file.
        /// </summary>
        /// <param name="filename"></param>
        public abstract bool Write(String filename);

        /// <summary>
        /// Write Map data to specified file with additional options.
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="options"></param>
        /// <returns></returns>
        public abstract bool Write(String filename, Dictionary<String, object> options);

        #endregion
    }

} // LORVIVIO.SceneXml.MapExport namespace
