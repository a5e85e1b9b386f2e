/*
 * Deserialises a memory stores reading: the store array arrives under key store, and the build
 * configuration arrives as a hash under key build that is matched against hashes of every
 * BuildConfig name.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using LORVIVIO.Statistics.Common.Attributes;
using LORVIVIO.ManagedRage;

namespace LORVIVIO.Statistics.Common.Dto.Telemetry.Raw
{
    [DataContract]
    public class TelemetryMemoryStoresDto : TelemetryCoordStatDto
    {
        #region Properties
        [DataMember]
        public BuildConfig BuildConfig { get; set; }

        [DataMember]
        [JsonValueProperty("store")]
        public TelemetryMemoryStoreDto[] StoresDto { get; set; }
        #endregion // Properties

        #region Build Config Deserialisation Kvp
        /// <summary>
        /// Hash-to-config lookup shared by all instances; built once on the first BuildConfigJson
        /// assignment and reused after that.
        /// </summary>
        private static IDictionary<uint, BuildConfig> s_buildConfigHashMap = null;

        /// <summary>
        /// Build config; as JSON; deserialisation crap.
        /// </summary>
        [JsonValueProperty("build")]
        public uint BuildConfigJson
        {
            set
            {
                if (null == s_buildConfigHashMap) {
                    s_buildConfigHashMap = new Dictionary<uint, BuildConfig>();
                    foreach (BuildConfig config in Enum.GetValues(typeof(BuildConfig)))
                    {
                        String configString = config.ToString();
                        // Indexer assignment, not Add, so two names with the same hash do not
                        // throw; the later one in enum order wins.
                        s_buildConfigHashMap[StringHashUtil.atStringHash(configString, 0)] = config;
                    }
                }
                // A hash with no matching config leaves BuildConfig unchanged.
                if (s_buildConfigHashMap.ContainsKey(value))
                    this.BuildConfig = s_buildConfigHashMap[value];
            }
        }
        #endregion // Build Config Deserialisation Kvp
    } // TelemetryMemoryStoresDto

} // LORVIVIO.Statistics.Common.Dto.Telemetry.Raw
