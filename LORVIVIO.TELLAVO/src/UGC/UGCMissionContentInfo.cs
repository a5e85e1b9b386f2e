using System;
using System.Linq;
using System.Xml.Linq;
using LitJson;

namespace LORVIVIO.TELLAVO.UGC
{
    /// <summary>
    /// Represents a piece of mission content.
    /// </summary>
    public class UGCMissionContentInfo : UGCContentInfo
    {
        #region Classes
        /// <summary>
        /// The general data for the ugc mission.
        /// </summary>
        public class GeneralData
        {
            /// <summary>
            /// The gta 5 mission type id.
            /// </summary>
            public int Type { get; internal set; }

            /// <summary>
            /// The gta 5 mission sub type id.
            /// </summary>
            public int SubType { get; internal set; }

            /// <summary>
            /// The positional x coordinate data for the ugc mission
            /// </summary>
            public float StartX { get; internal set; }

            /// <summary>
            /// The positional y coordinate data for the ugc mission
            /// </summary>
            public float StartY { get; internal set; }

            /// <summary>
            /// The positional z coordinate data for the ugc mission
            /// </summary>
            public float StartZ { get; internal set; }
        } // GeneralData

        /// <summary>
        /// The race data for the ugc mission.
        /// </summary>
        public class RaceData
        {
            /// <summary>
            /// The enum id for the vehicle type the ugc mission uses when deciding the vehicle for races
            /// </summary>
            public int VehicleType { get; internal set; }

            // The enum id for the race type the ugc mission uses when deciding how the race should be raced
            public int RaceType { get; internal set; }
        } // RaceData

        /// <summary>
        /// The mission rules that for the ugc mission.
        /// </summary>
        public class MissionRules
        {
            /// <summary>
            /// Flag indicating whether this missions allows team deathmatch on race
            /// tracks.
            /// </summary>
            public bool TeamDeathmatch { get; internal set; }

            /// <summary>
            /// Flag indicating whether this missions allows vehicle deathmatch on
            /// race tracks.
            /// </summary>
            public bool VehicleDeathmatch { get; internal set; }
        } // MissionRules
        #endregion // Classes

        #region Constructors
        /// <summary>
        /// Private constructor to prevent users from constructing this class
        /// directly.
        /// </summary>
        private UGCMissionContentInfo()
        {
            // The sub-objects are always created, so General, Race and Rules are never null, even
            // on a dummy instance.
            this.General = new GeneralData();
            this.Race = new RaceData();
            this.Rules = new MissionRules();
        }
        #endregion // Constructors

        #region Static Controller Methods
        /// <summary>
        /// Creates a new UGCMissionContentInfo object based on XML data from TELLAVO.
        /// The XML data is retrieved using the TELLAVO WebService "QueryContentXml".
        /// </summary>
        /// <param name="elem">The XML data to use to parse.</param>
        /// <param name="ns">The namepspace that the XML data is contained in.</param>
        /// <returns>New UGCMissionContentInfo object based on XML data from TELLAVO.</returns>
        internal static UGCMissionContentInfo CreateFromXElement(XElement elem, XNamespace ns)
        {
            UGCMissionContentInfo info = new UGCMissionContentInfo();
            // Base fields are read first, so a missing Metadata field throws before the JSON is
            // touched. Metadata is looked up again here because the base method does not expose
            // the element it found.
            info.InitialiseFromXElement(elem, ns);

            XElement metadataElem = elem.Element(ns + "Metadata");
            if (null == metadataElem)
            {
                throw new ArgumentNullException("Content element is missing the Metadata sub-element.");
            }

            XElement dataJsonElem = metadataElem.Element(ns + "DataJson");
            if (null == dataJsonElem)
            {
                throw new ArgumentNullException("Metadata element is missing the DataJson sub-element.");
            }

            // The DataJson text holds a JSON document and must contain mission/gen, mission/race
            // and mission/rule. Each missing key throws, and the checks run in that order.
            JsonData root = JsonMapper.ToObject(dataJsonElem.Value);
            if (!root.ContainsKey("mission"))
            {
                throw new ArgumentNullException("Json data missing \'mission\' element.");
            }

            JsonData mission = root["mission"];
            if (!mission.ContainsKey("gen"))
            {
                throw new ArgumentNullException("Json data missing \'mission/gen\' element.");
            }

            JsonData gen = mission["gen"];
            UGCMissionContentInfo.ParseGeneralData(info, gen);

            if (!mission.ContainsKey("race"))
            {
                throw new ArgumentNullException("Json data missing \'mission/race\' element.");
            }

            JsonData race = mission["race"];
            UGCMissionContentInfo.ParseRaceData(info, race);

            if (!mission.ContainsKey("rule"))
            {
                throw new ArgumentNullException("Json data missing \'mission/rule\' element.");
            }

            JsonData rule = mission["rule"];
            UGCMissionContentInfo.ParseRuleData(info, rule);

            return (info);
        }

        /// <summary>
        /// Utility method to parse the mission gen data
        /// </summary>
        /// <param name="info"></param>
        /// <param name="data"></param>
        private static void ParseGeneralData(UGCMissionContentInfo info, JsonData data)
        {
            if (!data.ContainsKey("type"))
            {
                throw new ArgumentNullException("Json data missing \'mission/gen/type\' element.");
            }
            // The explicit casts to int and float throw if the JSON value holds a different type.
            // For example, a whole-number coordinate read as an int will not cast to float.
            info.General.Type = (int)data["type"];

            if (!data.ContainsKey("subtype"))
            {
                throw new ArgumentNullException("Json data missing \'mission/gen/subtype\' element.");
            }
            info.General.SubType = (int)data["subtype"];

            if (!data.ContainsKey("start"))
            {
                throw new ArgumentNullException("Json data missing \'mission/gen/start\' element.");
            }
            JsonData start = data["start"];

            if (!start.ContainsKey("x"))
            {
                throw new ArgumentNullException("Json data missing \'mission/gen/start/x\' element.");
            }
            info.General.StartX = (float)(double)start["x"];

            if (!start.ContainsKey("y"))
            {
                throw new ArgumentNullException("Json data missing \'mission/gen/start/y\' element.");
            }
            info.General.StartY = (float)(double)start["y"];

            if (!start.ContainsKey("z"))
            {
                throw new ArgumentNullException("Json data missing \'mission/gen/start/z\' element.");
            }
            info.General.StartZ = (float)(double)start["z"];
        }

        /// <summary>
        /// Utility method to parse the mission race data.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="data"></param>
        private static void ParseRaceData(UGCMissionContentInfo info, JsonData data)
        {
            if (!data.ContainsKey("gtar"))
            {
                throw new ArgumentNullException("Json data missing \'mission/race/gtar\' element.");
            }
            // "gtar" fills RaceType and "ivm" fills VehicleType.
            info.Race.RaceType = (int)data["gtar"];

            if (!data.ContainsKey("ivm"))
            {
                throw new ArgumentNullException("Json data missing \'mission/race/ivm\' element.");
            }
            info.Race.VehicleType = (int)data["ivm"];
        }

        /// <summary>
        /// Utility method to parse the mission rule data.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="data"></param>
        private static void ParseRuleData(UGCMissionContentInfo info, JsonData data)
        {
            if (!data.ContainsKey("tdm"))
            {
                throw new ArgumentNullException("Json data missing \'mission/rule/tdm\' element.");
            }
            // Only the value 1 counts as true. Both 0 and 2 give false.
            info.Rules.TeamDeathmatch = ((int)data["tdm"] == 1) ? true : false;

            if (!data.ContainsKey("vdm"))
            {
                throw new ArgumentNullException("Json data missing \'mission/rule/vdm\' element.");
            }
            info.Rules.VehicleDeathmatch = ((int)data["vdm"] == 1) ? true : false;
        }

        /// <summary>
        /// Create a ugcmissioncontentinfo that has some dummy data in it.
        /// </summary>
        /// <param name="name">The name of the mission.</param>
        /// <returns></returns>
        [Obsolete]
        public static UGCMissionContentInfo CreateDummyInfo(String name)
        {
            // Only Name is set. The base fields stay null, false or zero, and Platform stays
            // Unknown.
            UGCMissionContentInfo info = new UGCMissionContentInfo();
            info.Name = name;
            return info;
        }
        #endregion // Static Controller Methods

        #region Properties
        /// <summary>
        /// The general data for this ugc mission instance.
        /// </summary>
        public GeneralData General { get; private set; }

        /// <summary>
        /// The race data for the ugc mission instance.
        /// </summary>
        public RaceData Race { get; private set; }

        /// <summary>
        /// The mission rules for the ugc mission instance.
        /// </summary>
        public MissionRules Rules { get; private set; }
        #endregion
    } // UGCMissionContentInfo
} // LORVIVIO.TELLAVO.UGC
