namespace LORVIVIO.Statistics.Common.Dto.SceneXml
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using LORVIVIO.Base.Math;
    using LORVIVIO.SceneXml.Material;

    /// <summary>
    /// Data contract for a sceneXml file: its objects and materials, sent to the statistics server.
    /// </summary>
    [DataContract(IsReference = true)]
    public class Scene
    {
        #region Properties
        /// <summary>
        /// Gets or sets the full, lowercased path of the scene xml file.
        /// </summary>
        [DataMember(Name = "filename")]
        public String Filename { get; set; }

        /// <summary>
        /// Gets or sets the scene xml version.
        /// </summary>
        [DataMember(Name = "version")]
        public float Version { get; set; }

        /// <summary>
        /// Gets or sets when the scene was exported.
        /// </summary>
        [DataMember(Name = "timestamp")]
        public DateTime Timestamp { get; set; }

        /// <summary>
        /// Gets or sets the user who exported the scene.
        /// </summary>
        [DataMember(Name = "username")]
        public String Username { get; set; }

        /// <summary>
        /// Gets or sets the top-level objects of the scene.
        /// </summary>
        [DataMember(Name = "objects")]
        public List<Object> Objects { get; set; }

        /// <summary>
        /// Gets or sets the materials of the scene.
        /// </summary>
        [DataMember(Name = "materials")]
        public List<Material> Materials { get; set; }

        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor.
        /// </summary>
        public Scene()
        {
            Objects = new List<Object>();
            Materials = new List<Material>();
        }
        #endregion // Constructor(s)
    } // class Scene
} // LORVIVIO.Statistics.Common.Dto.SceneXml namespace
