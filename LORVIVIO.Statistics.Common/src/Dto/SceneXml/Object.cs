namespace LORVIVIO.Statistics.Common.Dto.SceneXml
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using LORVIVIO.Base.Math;
    using LORVIVIO.SceneXml.Material;

    /// <summary>
    /// Data contract for an object defined in sceneXml, with its children, attributes and
    /// parameters.
    /// </summary>
    [DataContract(IsReference = true)]
    public class Object
    {
        #region Properties
        /// <summary>
        /// Gets or sets the object's guid.
        /// </summary>
        [DataMember(Name = "guid")]
        public Guid Guid { get; set; }

        /// <summary>
        /// Gets or sets the object's name.
        /// </summary>
        [DataMember(Name = "name")]
        public String Name { get; set; }

        /// <summary>
        /// Gets or sets the object's class.
        /// </summary>
        [DataMember(Name = "class")]
        public String Class { get; set; }

        /// <summary>
        /// Gets or sets the object's super class.
        /// </summary>
        [DataMember(Name = "superClass")]
        public String SuperClass { get; set; }

        /// <summary>
        /// Gets or sets the object's attribute class.
        /// </summary>
        [DataMember(Name = "attributeClass")]
        public String AttributeClass { get; set; }

        /// <summary>
        /// Gets or sets the guid of the object's material.
        /// </summary>
        [DataMember(Name = "materialGuid")]
        public Guid MaterialGuid { get; set; }

        /// <summary>
        /// Gets or sets the object's polygon count.
        /// </summary>
        [DataMember(Name = "polyCount")]
        public uint PolyCount { get; set; }

        /// <summary>
        /// Gets or sets the object translation.
        /// </summary>
        [DataMember(Name = "objectTranslation")]
        public Vector3f ObjectTranslation { get; set; }

        /// <summary>
        /// Gets or sets the object rotation.
        /// </summary>
        [DataMember(Name = "objectRotation")]
        public Quaternionf ObjectRotation { get; set; }

        /// <summary>
        /// Gets or sets the object scale.
        /// </summary>
        [DataMember(Name = "objectScale")]
        public Vector3f ObjectScale { get; set; }

        /// <summary>
        /// Gets or sets the node translation.
        /// </summary>
        [DataMember(Name = "nodeTranslation")]
        public Vector3f NodeTranslation { get; set; }

        /// <summary>
        /// Gets or sets the node rotation.
        /// </summary>
        [DataMember(Name = "nodeRotation")]
        public Quaternionf NodeRotation { get; set; }

        /// <summary>
        /// Gets or sets the node scale.
        /// </summary>
        [DataMember(Name = "nodeScale")]
        public Vector3f NodeScale { get; set; }

        /// <summary>
        /// Gets or sets the local bounding box.
        /// </summary>
        [DataMember(Name = "localBoundingBox")]
        public BoundingBox3f LocalBoundingBox { get; set; }

        /// <summary>
        /// Gets or sets the world bounding box.
        /// </summary>
        [DataMember(Name = "worldBoundingBox")]
        public BoundingBox3f WorldBoundingBox { get; set; }

        /// <summary>
        /// Gets or sets the child objects.
        /// </summary>
        [DataMember(Name = "children")]
        public List<Object> Children { get; set; }

        /// <summary>
        /// Gets or sets the object's attributes.
        /// </summary>
        [DataMember(Name = "attributes")]
        public List<Attribute> Attributes { get; set; }

        /// <summary>
        /// Gets or sets the object's parameters (first param block).
        /// </summary>
        [DataMember(Name = "parameters")]
        public List<Parameter> Parameters { get; set; }

        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor.
        /// </summary>
        public Object()
        {
            Children = new List<Object>();
            Attributes = new List<Attribute>();
            Parameters = new List<Parameter>();
        }
        #endregion // Constructor(s)
    } // class Object
} // LORVIVIO.Statistics.Common.Dto.SceneXml namespace
