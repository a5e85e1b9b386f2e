namespace LORVIVIO.Statistics.Common.Dto.Reports
{
    using System;
    using System.Runtime.Serialization;


    /// <summary>
    /// This is only being made available to support the MMR Admin serving of reports. Users can supply
    /// these to get custom defined input to reports.
    /// </summary>
    [DataContract]
    public class ReportParameter : IDto
    {
        #region Properties

        /// <summary>
        /// The wire names of these members form the contract with report clients.
        /// </summary>
        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "type")]
        public string Type { get; set; }

        [DataMember(Name = "description")]
        public string Description { get; set; }

        /// <summary>
        /// Set by the service to mark inputs the user must supply. Nothing in this class enforces
        /// it.
        /// </summary>
        [DataMember(Name = "required")]
        public bool Required { get; set; }

        /// <summary>
        /// This is the property that will be set by the user to any value.
        /// </summary>
        [DataMember(Name = "value")]
        public string Value { get; set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Parameterless constructor for serialisation; all members stay null or false.
        /// </summary>
        public ReportParameter()
        {
        }

        /// <summary>
        /// Value is left null so that the user sets it before the report runs.
        /// </summary>
        public ReportParameter(string name, string type, string description, bool required)
        {
            Name = name;
            Type = type;
            Description = description;
            Required = required;
        }
        #endregion // Constructor(s)
    } // ReportParameter
} // LORVIVIO.Statistics.Common.Dto.Reports namespace
