using System;
using System.Collections.Generic;
using LORVIVIO.SceneXml.MapExport.Framework.Collections;

namespace LORVIVIO.SceneXml.MapExport.Project.GTA5.Collections
{
    
    /// <summary>
    /// ITYP container; this collection stores all the data required to build an
    /// ITYP container.  
    /// </summary>
    /// <remarks>
    /// This class holds Archetypes and Entities, which
    /// gets built as ITYP.BaseArchetypes.
    /// </remarks>
    public class ITYPContainer : Framework.Collections.ITYPContainer
    {
        #region Member Properties

        /// <summary>
        /// Keyed by composite type name; the key must be unique.
        /// </summary>
        public Dictionary< String, CompositeEntityType > CompositeEntityTypes { get; protected set; }

        #endregion // Member Properties

        #region Constructor(s)

        /// <summary>
        /// Constructor.
        /// </summary>
        public ITYPContainer()
        {
            this.Reset();
        }

        /// <summary>
        /// Constructor; taking ITYP container name.
        /// </summary>
        /// <param name="name"></param>
        public ITYPContainer( String name )
            : base( name )
        {
            this.Reset();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Override for Reset to erase this collections composite entity types.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            // Replaces the dictionary instead of clearing it, so any reference to the old one
            // keeps its contents.
            CompositeEntityTypes = new Dictionary< String, CompositeEntityType >();
        }

        /// <summary>
        /// Add a composite entity type entry.
        /// </summary>
        /// <param name="compType"></param>
        public void AddCompositeEntityType( CompositeEntityType compType )
        {
            // Dictionary.Add throws on a duplicate name.
            CompositeEntityTypes.Add( compType.Name, compType );
        }

        /// <summary>
        /// Add a number of composite entity type entries.
        /// </summary>
        /// <param name="compTypes"></param>
        public void AddCompositeEntityTypeRange( IEnumerable<CompositeEntityType> compTypes )
        {
            foreach ( CompositeEntityType compType in compTypes )
                this.AddCompositeEntityType( compType );
        }

        /// <summary>
        /// Merges this definition container with another definition containers data
        /// The source containers data will be override by this instance.
        /// </summary>
        /// <param name="sourceContainer"></param>
        public override void MergeWith( Framework.Collections.ITYPContainer sourceContainer )
        {
            base.MergeWith( sourceContainer );
            // The cast throws if the source is not this project's ITYPContainer. A composite type
            // name that already exists here also throws.
            AddCompositeEntityTypeRange( ( (ITYPContainer)sourceContainer ).CompositeEntityTypes.Values );
        }

        #endregion // Public Methods
    }
} // LORVIVIO.SceneXml.MapExport.Project.GTA5.Collections
