using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Pipeline.Content;
using LORVIVIO.Base.Math;
using LORVIVIO.Base.Logging;
using LORVIVIO.SceneXml.MapExport.Framework;
using LORVIVIO.SceneXml.MapExport.Framework.Collections;
using LORVIVIO.SceneXml.MapExport.Util;
using LORVIVIO.Model.Common;
using LORVIVIO.Model.Map;
using LORVIVIO.Configuration;


namespace LORVIVIO.SceneXml.MapExport.Project.GTA5_NG.Collections
{
    /// <summary>
    /// IMAP container derived class.
    /// </summary>
    /// <remarks>
    /// This container adds support for the following inline IMAP container 
    /// objects:
    ///   - Block
    ///   - Car Generator
    ///   - Time Cycle Modifier Box
    ///   - Instanced entity data
    /// </remarks>
    public class IMAPContainer : LORVIVIO.SceneXml.MapExport.Framework.Collections.IMAPContainer
    {
        #region Properties
        /// <summary>
        /// Block objects for this container.
        /// </summary>
        public Block[] Blocks
        {
            get
            {
                // Each call returns a new array, so adding to it does not change the container.
                return m_Blocks.ToArray();
            }
        }

        /// <summary>
        /// Car Generator objects contained in this container.
        /// </summary>
        public CarGen[] CarGens
        {
            get
            {
                return m_CarGens.ToArray();
            }
        }

        /// <summary>
        /// Time Cycle Modifier Box objects contained in this container.
        /// </summary>
        public TargetObjectDef[] TimeCycleModifierBoxes
        {
            get
            {
                return m_TimeCycleModifierBoxes.ToArray();
            }
        }

        /// <summary>
        /// Instanced entity data for this container.
        /// </summary>
        public InstancedEntityData InstanceEntityData
        {
            get
            {
                return (m_InstancedEntityData);
            }
        }
        #endregion // Properties

        #region Member Data
        /// <summary>
        /// Blocks associated with this container.
        /// </summary>
        protected List<Block> m_Blocks;

        /// <summary>
        /// Cargens associated with this container.
        /// </summary>
        protected List<CarGen> m_CarGens;

        /// <summary>
        /// Time Cycle Modifier Boxes associated with this container.
        /// </summary>
        protected List<TargetObjectDef> m_TimeCycleModifierBoxes;

        /// <summary>
        /// Instanced entity data associated with this container.
        /// </summary>
        protected InstancedEntityData m_InstancedEntityData;
        #endregion // Member Data

        #region Constructor(s)
        /// <summary>
        /// Default constructor.
        /// </summary>
        public IMAPContainer()
            : base()
        {
            // Reset allocates the lists; without it every Add method would hit a null list.
            this.Reset();
        }

        /// <summary>
        /// Constructor; from name.
        /// </summary>
        /// <param name="name"></param>
        public IMAPContainer(string name)
            : base(name)
        {
            this.Reset();
        }

        /// <summary>
        /// Constructor; set extents.
        /// </summary>
        public IMAPContainer(string name, BoundingBox3f streamingExtents, BoundingBox3f entityExtents)
            : base(name)
        {
            // Extents are set after Reset so the reset does not overwrite them.
            this.Reset();

            this.StreamingBoundingBox = streamingExtents;
            this.EntityBoundingBox = entityExtents;
        }

        #endregion // Constructor(s)

        #region Controller Methods
        /// <summary>
        /// Reset member data.
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            this.m_Blocks = new List<Block>();
            this.m_CarGens = new List<CarGen>();
            this.m_TimeCycleModifierBoxes = new List<TargetObjectDef>();
            // Reset also drops any instanced data link, split size and platform splits set
            // earlier.
            this.m_InstancedEntityData = new InstancedEntityData();
        }

        /// <summary>
        /// Adds a block and flags the container as holding block info.
        /// </summary>
        public void AddBlock(Block block)
        {
            this.m_Blocks.Add(block);
            // Only the single-block add sets the block info flag; AddBlockRange leaves
            // ContentFlags unchanged.
            this.ContentFlags |= IMAP_eContentFlags.CF_BLOCKINFO;
        }

        /// <summary>
        /// Adds a range of blocks.
        /// </summary>
        public void AddBlockRange(IEnumerable<Block> blocks)
        {
            this.m_Blocks.AddRange(blocks);
        }

        /// <summary>
        /// Adds a car generator.
        /// </summary>
        public void AddCarGen(CarGen cargen)
        {
            // No duplicate check: adding the same generator twice stores it twice.
            this.m_CarGens.Add(cargen);
        }

        /// <summary>
        /// Adds a range of car generators.
        /// </summary>
        public void AddCarGenRange(IEnumerable<CarGen> cargens)
        {
            foreach (CarGen cargen in cargens)
                this.AddCarGen(cargen);
        }

        /// <summary>
        /// Adds a time cycle modifier box.
        /// </summary>
        public void AddTimeCycleModifierBox(TargetObjectDef o)
        {
            this.m_TimeCycleModifierBoxes.Add(o);
        }

        /// <summary>
        /// Expands the entity and streaming extents by the time cycle modifier boxes.
        /// </summary>
        public void IncorporateTimeCycleBoxExtents()
        {
            // Boxes added after this call are not included; call it once all boxes are added.
            foreach (TargetObjectDef ob in this.m_TimeCycleModifierBoxes)
            {
                // Both boxes grow, so the streaming box is never left smaller than the entity box
                // because of these volumes.
                this.EntityBoundingBox.Expand(ob.WorldBoundingBox);
                this.StreamingBoundingBox.Expand(ob.WorldBoundingBox);
            }
        }

        /// <summary>
        /// Sets the location of the associated instanced data.
        /// </summary>
        /// <param name="imapLink"></param>
        public void SetInstancedDataIMAPLink(String imapLink)
        {
            this.InstanceEntityData.IMAPLink = imapLink;
        }

        /// <summary>
        /// Adds a list of grass entities to the container.
        /// </summary>
        public void AddGrassEntities(String platformString, InstancedEntityList grassEntities)
        {
            // The flag is set even before the list is added, and stays set for the container's
            // lifetime until Reset.
            ContentFlags |= IMAP_eContentFlags.CF_INSTANCED_ENTITIES;
            // Lists are grouped per platform string; the first list for a platform creates its
            // bucket.
            if (!InstanceEntityData.GrassEntitiesList.ContainsKey(platformString))
                InstanceEntityData.GrassEntitiesList.Add(platformString, new List<InstancedEntityList>());
            
            InstanceEntityData.GrassEntitiesList[platformString].Add(grassEntities);   
        }

        /// <summary>
        /// Adds a list of tree entities to the container
        /// </summary>
        public void AddTreeEntities(String platformString, InstancedEntityList treeEntities)
        {
            ContentFlags |= IMAP_eContentFlags.CF_INSTANCED_ENTITIES;
            if (!InstanceEntityData.TreeEntitiesList.ContainsKey(platformString))
                InstanceEntityData.TreeEntitiesList.Add(platformString, new List<InstancedEntityList>());

            InstanceEntityData.TreeEntitiesList[platformString].Add(treeEntities);   
        }

        public void SetNextGenInstanceSplitSize(int splitSize)
        {
            InstanceEntityData.NextGenSplitSize = splitSize;
        }

        public void AddNextGenSplitPlatform(String platformString)
        {
            InstanceEntityData.NextGenPlatformSplits.Add(platformString);
        }
        #endregion // Controller Methods
    }

} // LORVIVIO.SceneXml.MapExport.Project.GTA5_NG.Collections namespace
