namespace LORVIVIO.Statistics.Common.Dto.SceneXml
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Data contract attribute this is used by data service to return
    /// the information for attributes defined in sceneXml.
    /// </summary>
    [DataContract(IsReference = true)]
    public class Attribute
    {
        #region Properties

        /// <summary>
        /// Gets or sets the name of the attribute.
        /// </summary>
        [DataMember(Name = "name")]
        public String Name { get; set; }

        /// <summary>
        /// Gets or sets the value of the attribute in string form. Can be null.
        /// </summary>
        [DataMember(Name = "stringValue")]
        public String StringValue { get; set; }

        /// <summary>
        /// Gets or sets the value of the attribute as an integer. Can be null.
        /// </summary>
        [DataMember(Name = "intValue")]
        public Int32? IntValue { get; set; }

        /// <summary>
        /// Gets or sets the value of the attribute as a float. Can be null.
        /// </summary>
        [DataMember(Name = "floatValue")]
        public float? FloatValue { get; set; }

        /// <summary>
        /// Gets or sets the value of the attribute as a bool. Can be null.
        /// </summary>
        [DataMember(Name = "boolValue")]
        public Boolean? BoolValue { get; set; }
        #endregion // Properties
    } // class Attribute
} // LORVIVIO.Statistics.Common.Dto.SceneXml namespace
