/*
 * Base for breakdown rows whose Name is built from a numeric code. Each set-only surrogate takes
 * an int or bool, turns it into an enum value and stores a readable label in Name. A code that is
 * not a member of its enum falls back to that enum's Unknown member, so Name still gets a label
 * instead of coming from an undefined enum value. The race-type and team-deathmatch surrogates
 * share two private fields and rebuild Name from both. When several surrogates are set on one
 * object, the last one decides Name.
 */
using System;
using LORVIVIO.Base.Extensions;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.Telemetry
{
    [DataContract]
    [Serializable]
    public abstract class FreemodeMatchTypeBreakdownItemBase
    {
        [DataMember]
        public String Name
        {
            get;
            set;
        }

        [DataMember]
        public ulong UniqueGamers
        {
            get;
            set;
        }

        #region helpers

        // Used for HSD surrogates.
        public int RaceSubTypeSurrogate
        {
            set
            {
                RaceSubType subType;

                // For example, a code with no matching RaceSubType member yields the friendly name
                // of RaceSubType.Unknown.
                if (Enum.IsDefined(typeof(RaceSubType), value))
                {
                    subType = (RaceSubType)value;
                }
                else
                {
                    subType = RaceSubType.Unknown;
                }

                Name = subType.GetFriendlyNameValue();
            }
        }

        public int MissionSubTypeSurrogate
        {
            set
            {
                MissionSubType subType;

                if (Enum.IsDefined(typeof(MissionSubType), value))
                {
                    subType = (MissionSubType)value;
                }
                else
                {
                    subType = MissionSubType.Unknown;
                }

                Name = subType.GetFriendlyNameValue();
            }
        }

        private RaceType m_raceType;

        public int RaceTypeSurrogate
        {
            set
            {
                RaceType raceType;

                if (Enum.IsDefined(typeof(RaceType), value))
                {
                    raceType = (RaceType)value;
                }
                else
                {
                    raceType = RaceType.Unknown;
                }

                m_raceType = raceType;
                // Name combines the stored team flag with the race type. With the flag already
                // true it becomes "Rally " followed by the member name; with the flag false it is
                // just the member name. It uses ToString here, not the friendly name.
                Name = (m_teamDM ? "Rally " : "" ) + m_raceType.ToString();
            }
        }

		private bool m_teamDM;

        public bool TeamDeathmatchSurrogate
        {
            set
            {
                m_teamDM = value;
                // Rebuilds Name with the current race type, so the race-type and team surrogates
                // can be set in either order. If this is set alone, ToString of the race type's
                // default value zero is appended.
                Name = (m_teamDM ? "Rally " : "" ) + m_raceType.ToString();
            }
        }

        public int DeathmatchSubTypeSurrogate
        {
            set
            {
                DeathmatchSubType subType;

                if (Enum.IsDefined(typeof(DeathmatchSubType), value))
                {
                    subType = (DeathmatchSubType)value;
                }
                else
                {
                    subType = DeathmatchSubType.Unknown;
                }

                Name = subType.GetFriendlyNameValue();
            }
        }

        public int DeathmatchVehicleTypeSurrogate
        {
            set
            {
                // Unlike the other surrogates, no IsDefined check happens here; turning the code
                // into an enum value is left to the conversion helper.
                DeathmatchVehicleType deathmatchVehicleType = DeathmatchVehicleTypeUtils.ConvertToDeathmatchVehicleType(value);
                Name = deathmatchVehicleType.GetFriendlyNameValue();
            }
        }
        #endregion
    }
} // LORVIVIO.Statistics.Common.Model.Telemetry
