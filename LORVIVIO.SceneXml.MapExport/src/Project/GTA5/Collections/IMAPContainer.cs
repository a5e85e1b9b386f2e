using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Base.Math;
using LORVIVIO.SceneXml.MapExport.Framework;
using LORVIVIO.SceneXml.MapExport.Framework.Collections;
using System;
using LORVIVIO.Base.Collections;

namespace LORVIVIO.SceneXml.MapExport.Project.GTA5.Collections
{
    /// <summary>
    /// IMAP container; this collection stores all the data required to build an
    /// IMAP container.
    /// </summary>
    /// <remarks>
    /// This class holds CarGens, Entities and Block data which are built in 
    /// different formats (i.e. Entities -> IMAP.Instances or CarGens -> IMAP.CarGens).
    /// </remarks>
    public class IMAPContainer : Framework.Collections.IMAPContainer
    {
        #region Members

        /// <summary>
        /// IPL blocks (partitioning).
        /// </summary>
        protected List<Block> m_Blocks;

        /// <summary>
        /// CarGen data.
        /// </summary>
        protected List<CarGen> m_CarGens;

        /// <summary>
        /// TimeCycle Modifier Boxes.
        /// </summary>
        protected List<TargetObjectDef> m_TimeCycleModifierBoxes;

        /// <summary>
        /// Instanced Entity Data format
        /// </summary>
        protected InstancedEntityData m_InstancedEntityData;

        #endregion // Members

        /// <summary>
        /// These accessors return array copies, so changing the result does not change the
        /// container.
        /// </summary>
        public Block[] Blocks
        {
            get { return m_Blocks.ToArray(); }
        }

        public CarGen[] CarGens
        {
            get { return m_CarGens.ToArray(); }
        }

        public TargetObjectDef[] TimeCycleModifierBoxes
        {
            get { return m_TimeCycleModifierBoxes.ToArray(); }
        }
        public InstancedEntityData InstanceEntityData
        {
            get { return m_InstancedEntityData; }
        }

        #region Constructor(s)

        /// <summary>
        /// Constructor.
        /// </summary>
        public IMAPContainer()
        {
            // Reset builds the lists, so every constructor has to call it before the lists are
            // used.
            Reset();
        }

        /// <summary>
        /// Constructor; taking the desired name.
        /// </summary>
        /// <param name="name"></param>
        public IMAPContainer( String name )
            : base( name )
        {
            Reset();
        }

        public IMAPContainer( String name, BoundingBox3f streamingExtents, BoundingBox3f entityExtents )
            : base( name )
        {
            Reset();
            // The given boxes are stored as passed, after Reset.
            this.StreamingBoundingBox = streamingExtents;
            this.EntityBoundingBox = entityExtents;
        }

        #endregion // Constructor(s)

        #region Public Methods

        public override void Reset()
        {
            base.Reset();
            this.m_Blocks = new List<Block>();
            this.m_CarGens = new List<CarGen>();
            this.m_TimeCycleModifierBoxes = new List<TargetObjectDef>();
            m_InstancedEntityData = new InstancedEntityData();
        }

        public void AddBlock( Block block )
        {
            this.m_Blocks.Add( block );
            // Only AddBlock sets the block-info flag; AddBlockRange adds blocks without setting
            // it.
            this.ContentFlags |= IMAP_eContentFlags.CF_BLOCKINFO;
        }

        public void AddBlockRange( IEnumerable< Block > blocks )
        {
            this.m_Blocks.AddRange( blocks );
        }

        public void AddCarGen( CarGen cargen )
        {
            this.m_CarGens.Add( cargen );
        }

        public void AddCarGenRange( IEnumerable< CarGen > cargens )
        {
            foreach ( CarGen cargen in cargens )
                this.AddCarGen( cargen );
        }
        public void AddTimeCycleModifierBox( TargetObjectDef o )
        {
            this.m_TimeCycleModifierBoxes.Add(o);
        }

        /// <summary>
        /// Grows both the entity box and the streaming box by each time-cycle box. Calling it twice
        /// does no more harm, because Expand only grows a box.
        /// </summary>
        public void IncorporateTimeCycleBoxExtents()
        {
            foreach ( TargetObjectDef timeBox in m_TimeCycleModifierBoxes )
            {
                this.EntityBoundingBox.Expand( timeBox.WorldBoundingBox );
                this.StreamingBoundingBox.Expand( timeBox.WorldBoundingBox );
            }
        }
        #endregion // Public Methods

        #region Instance Data Methods
        /// <summary>
        /// Set a link there the picker files are generated.
        /// </summary>
        /// <param name="imapLink"></param>
        public void SetInstancedDataIMAPLink(String imapLink)
        {
            this.InstanceEntityData.IMAPLink = imapLink;
        }

        /// <summary>
        /// Add the grass entity list to the grass entities on the IMAP container.
        /// </summary>
        /// <param name="grassEntities">Entity list object.</param>
        public void AddGrassEntities( String platformString, InstancedEntityList grassEntities)
        {
            ContentFlags |= IMAP_eContentFlags.CF_INSTANCED_ENTITIES;
            // The list for a platform is created the first time that platform is used; later calls
            // append to it.
            if ( !InstanceEntityData.GrassEntitiesList.ContainsKey( platformString ) )
                InstanceEntityData.GrassEntitiesList.Add( platformString, new List< InstancedEntityList >() );
            InstanceEntityData.GrassEntitiesList[ platformString ].Add( grassEntities );
        }

        /// <summary>
        /// Add the tree entity list to the tree entities on the IMAP container.
        /// </summary>
        /// <param name="treeEntities">Entity list object.</param>
        public void AddTreeEntities(String platformString,  InstancedEntityList treeEntities)
        {
            ContentFlags |= IMAP_eContentFlags.CF_INSTANCED_ENTITIES;
            if ( !InstanceEntityData.TreeEntitiesList.ContainsKey( platformString ) )
                InstanceEntityData.TreeEntitiesList.Add( platformString, new List< InstancedEntityList >() );
            InstanceEntityData.TreeEntitiesList[ platformString ].Add( treeEntities );
        }

        /// <summary>
        /// Set the split size of the next gen instances
        /// </summary>
        /// <param name="splitSize"></param>
        public void SetNextGenInstanceSplitSize( Int32 splitSize )
        {
            InstanceEntityData.NextGenSplitSize = splitSize;
        }

        /// <summary>
        /// Add a platform to be generated.
        /// </summary>
        /// <param name="platformString"></param>
        public void AddNextGenSplitPlatform(String platformString)
        {
            InstanceEntityData.NextGenPlatformSplits.Add(platformString);
        }

        #endregion // Instance Data Methods
    }
} // LORVIVIO.SceneXml.MapExport.Project.GTA5.Collections namespace
