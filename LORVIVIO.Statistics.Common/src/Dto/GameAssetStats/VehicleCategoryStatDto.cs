namespace LORVIVIO.Statistics.Common.Dto.GameAssetStats
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using LORVIVIO.Model.Common.Report;

    /// <summary>
    /// Represents a single vehicle category stat.
    /// </summary>
    [Serializable]
    [DataContract]
    [ReportType]
    public class VehicleCategoryStatDto : DtoBase
    {
        #region Properties
        /// <summary>
        /// The name of this vehicle category.
        /// </summary>
        [DataMember]
        public String CategoryName { get; set; }

        /// <summary>
        /// The total distance driven by all vehicles in this category.
        /// </summary>
        [DataMember]
        public float TotalDistanceDriven { get; set; }

        /// <summary>
        /// A list of all the vehicle for this category that played in this profile.
        /// </summary>
        [DataMember(Name = "PerVehicleStats")]
        public List<VehicleProfileStatDto> PerVehicleStats { get; set; }
        #endregion // Properties

        #region Constructors
        /// <summary>
        /// Internal constructor for serialisation.
        /// </summary>
        internal VehicleCategoryStatDto()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VehicleCategoryStatDto"/> class.
        /// </summary>
        /// <param name="categoryName">
        /// The name of this vehicle category.
        /// </param>
        public VehicleCategoryStatDto(String categoryName)
        {
            // The list is created only here. The internal parameterless constructor leaves
            // PerVehicleStats null, so AddVehicleStat throws on such an instance.
            CategoryName = categoryName;
            PerVehicleStats = new List<VehicleProfileStatDto>();
        }
        #endregion // Constructors

        #region Public Function
        /// <summary>
        /// Add a single vehicle stat to the category.
        /// </summary>
        /// <param name="stat"></param>
        public void AddVehicleStat(VehicleProfileStatDto stat)
        {
            // Keeps TotalDistanceDriven equal to the sum of the added stats. Adding the same stat
            // twice counts its distance twice, and editing the list directly bypasses the total. A
            // null stat is added to the list before the distance read throws.
            this.PerVehicleStats.Add(stat);
            this.TotalDistanceDriven += stat.TotalDistanceDriven;
        }
        #endregion // Public Function
    } // VehicleCategoryStatDto
} // LORVIVIO.Statistics.Common.Dto.GameAssetStats
