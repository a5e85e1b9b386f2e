using System;
using System.Collections.Generic;
using LORVIVIO.SceneXml.MapExport.Util;

namespace LORVIVIO.SceneXml.MapExport
{
    public abstract class InstanceBase
    {
        #region Supporting Structures

        /// <summary>
        /// 
        /// </summary>
        public enum StreamModeType
        {
            Streamed = 0,
            StreamedBig,
            NotStreamed
        }

        #endregion // Supporting Structures


        #region Instance Member Data

        /// <summary>
        /// LOD distance.
        /// </summary>
        private float m_fLODDistance;

        /// <summary>
        /// Streaming mode (generally set in ExportData.DetermineStreamModes()).
        /// </summary>
        private StreamModeType m_eStreamMode;

        /// <summary>
        /// 
        /// </summary>
        private int m_idxLODParentIndex;

        /// <summary>
        /// 
        /// </summary>
        private TargetObjectDef m_Object;

        /// <summary>
        /// Scene we belong to.
        /// </summary>
        protected Scene m_Scene;

        #endregion // Instance Member Data

        #region Properties
        /// <summary>
        /// LOD distance.
        /// </summary>
        public float LODDistance
        {
            get { return m_fLODDistance; }
            internal set { m_fLODDistance = value; }
        }

        /// <summary>
        /// Streaming mode.
        /// </summary>
        public StreamModeType StreamMode
        {
            get { return m_eStreamMode; }
            protected set { m_eStreamMode = value; }
        }

        /// <summary>
        /// LOD parent index; -1 if none.
        /// </summary>
        public int LODParentIndex
        {
            get { return m_idxLODParentIndex; }
            set { m_idxLODParentIndex = value; }
        }

        /// <summary>
        /// Object Reference.
        /// </summary>
        public TargetObjectDef Object
        {
            get { return m_Object; }
            protected set { m_Object = value; }
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// 
        /// </summary>
        /// <param name="scene"></param>
        public InstanceBase(Scene scene)
        {
            // The scene-only constructor leaves the object null and the mode NotStreamed. The
            // constructor that takes an object starts it as Streamed.
            this.m_eStreamMode = StreamModeType.NotStreamed;
            this.m_Scene = scene;
            this.m_Object = null;
            // -1 means no LOD parent, matching the LODParentIndex documentation.
            this.m_idxLODParentIndex = -1;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="scene"></param>
        /// <param name="obj"></param>
        /// <param name="reader"></param>
        public InstanceBase(Scene scene, TargetObjectDef obj, IDEReaderBasic reader)
        {
            // The reader parameter is accepted but never read. Only the scene and object are
            // stored.
            this.m_eStreamMode = StreamModeType.Streamed;
            this.m_Scene = scene;
            this.m_Object = obj;
            this.m_idxLODParentIndex = -1;
        }
        #endregion // Constructor(s)

        #region Controller Methods
        /// <summary>
        /// 
        /// </summary>
        /// <param name="blocks"></param>
        /// <returns></returns>
        public abstract String ToIPLInst(String[] blocks);

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public abstract String ToIPLBlock();

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public abstract String ToIPLCarGen();

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public abstract String ToIPL2dfx();

        /// <summary>
        /// 
        /// </summary>
        /// <param name="blocks"></param>
        /// <returns></returns>
        public abstract String ToIPLMiloPlus(String[] blocks);

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public abstract String ToIPLVehicleNode();

        /// <summary>
        /// 
        /// </summary>
        /// <param name="nodes"></param>
        /// <returns></returns>
        public abstract String ToIPLVehicleLink(List<Guid> nodes);

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public abstract String ToIPLPatrolNode();

        /// <summary>
        /// 
        /// </summary>
        /// <param name="nodes"></param>
        /// <returns></returns>
        public abstract String ToIPLPatrolLink(List<Guid> nodes);

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public abstract String ToIPLTimeCycle();
        #endregion // Controller Methods
    }

} // LORVIVIO.SceneXml.MapExport namespace
