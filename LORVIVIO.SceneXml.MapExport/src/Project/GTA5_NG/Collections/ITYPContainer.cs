using System;
using System.Collections.Generic;
using LORVIVIO.SceneXml.MapExport.Framework.Collections;
using LORVIVIO.SceneXml.MapExport.Framework;
using LORVIVIO.SceneXml.MapExport.Util;
using LORVIVIO.Base.Logging;

namespace LORVIVIO.SceneXml.MapExport.Project.GTA5_NG.Collections
{
    /// <summary>
    /// ITYP container; adds composite entity type support.
    /// </summary>
    public class ITYPContainer : 
        LORVIVIO.SceneXml.MapExport.Framework.Collections.ITYPContainer
    {
        #region Properties
        /// <summary>
        /// Dictionary of CompositeEntityType objects.
        /// </summary>
        public Dictionary<String, CompositeEntityType> CompositeEntityTypes
        {
            get;
            protected set;
        }
        #endregion // Properties

        #region Constructor(s)

        /// <summary>
        /// Default constructor for ITYP container.
        /// </summary>
        public ITYPContainer()
            : base()
        {
            this.Reset();
        }

        /// <summary>
        /// Construct a new ITYP container object with the specific
        /// output name.
        /// </summary>
        /// <param name="name"></param>
        public ITYPContainer(String name)
            : base(name)
        {
            this.Reset();
        }
        #endregion // Constructor(s)

        #region Controller Methods
        /// <summary>
        /// Reset member data.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            // Reset replaces the dictionary, so references taken earlier keep the old contents.
            this.CompositeEntityTypes = new Dictionary<String, CompositeEntityType>();
        }

        /// <summary>
        /// Adds a composite entity type, keyed by its name.
        /// </summary>
        public void AddCompositeEntityType(CompositeEntityType compType)
        {
            // Keys are names; adding a second type with an existing name throws.
            this.CompositeEntityTypes.Add(compType.Name, compType);
        }

        /// <summary>
        /// Adds a range of composite entity types.
        /// </summary>
        public void AddCompositeEntityTypeRange(IEnumerable<CompositeEntityType> compTypes)
        {
            foreach (CompositeEntityType compType in compTypes)
                this.AddCompositeEntityType(compType);
        }

        /// <summary>
        /// Merge with another container.
        /// </summary>
        /// <param name="sourceContainer"></param>
        public override void MergeWith(LORVIVIO.SceneXml.MapExport.Framework.Collections.ITYPContainer sourceContainer)
        {
            base.MergeWith(sourceContainer);

            // Composite entity types.
            ITYPContainer gta4ItypContainer = (ITYPContainer)sourceContainer;
            this.AddCompositeEntityTypeRange(gta4ItypContainer.CompositeEntityTypes.Values);
        }
        #endregion // Controller Methods
    }

} // LORVIVIO.SceneXml.MapExport.Project.GTA5_NG.Collections namespace
