namespace LORVIVIO.Statistics.Common.Dto.SceneXml
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using LORVIVIO.Base.Math;
    using LORVIVIO.SceneXml.Material;

    /// <summary>
    /// Data contract for a parameter of an object defined in sceneXml.
    /// </summary>
    [DataContract(IsReference = true)]
    public class Parameter
    {
        #region Properties
        /// <summary>
        /// Gets or sets the name of the parameter.
        /// </summary>
        [DataMember(Name = "name")]
        public String Name { get; set; }

        /// <summary>
        /// Gets or sets the value of the parameter in string form. Can be null.
        /// </summary>
        [DataMember(Name = "stringValue")]
        public String StringValue { get; set; }

        /// <summary>
        /// Gets or sets the value of the parameter as an integer. Can be null.
        /// </summary>
        [DataMember(Name = "intValue")]
        public Int32? IntValue { get; set; }

        /// <summary>
        /// Gets or sets the value of the parameter as a float. Can be null.
        /// </summary>
        [DataMember(Name = "floatValue")]
        public float? FloatValue { get; set; }

        /// <summary>
        /// Gets or sets the value of the parameter as a bool. Can be null.
        /// </summary>
        [DataMember(Name = "boolValue")]
        public Boolean? BoolValue { get; set; }

        #endregion // Properties
    } // class Parameter
} // LORVIVIO.Statistics.Common.Dto.SceneXml namespace
