/*
 * Builds spawn point records from one of several sources: a scene object (its position and its
 * spawn type parameter), an XML element whose numeric ids are turned into names through a
 * SpawnPointLookupTables, a bare name, or a statistics DTO. The XML constructor reads each field
 * from a named text element first and falls back to a numeric "value" attribute looked up in the
 * tables. ModelSet resolution depends on SpawnType, so SpawnType must be read before it. All
 * properties have private setters, so after construction only LoadStatsFromDatabase changes them.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using System.Xml.XPath;
using LORVIVIO.Base.Editor;
using LORVIVIO.Base.Math;
using LORVIVIO.Model.Common;
using LORVIVIO.Model.Common.Map;
using LORVIVIO.SceneXml;
using LORVIVIO.Statistics.Common.Dto;
using LORVIVIO.Statistics.Common.Dto.GameAssetStats;

namespace LORVIVIO.Model.Asset
{
    public class SpawnPoint : AssetBase, ISpawnPoint
    {
        #region Constants
        /// <summary>
        /// Position is read from this element, or from the element named by c_oldPositionElement
        /// when this one is absent.
        /// </summary>
        private const string c_positionElement = "vPositionAndDirection";
        private const string c_oldPositionElement = "offsetPosition";
        private const string c_spawnTypeElement = "spawnType";
        private const string c_spawnGroupElement = "group";
        private const string c_modelSetElement = "pedType";
        private const string c_availabilityElement = "availableInMpSp";
        private const string c_timeUntilPedLeavesElement = "timeTillPedLeaves";
        private const string c_startTimeElement = "start";
        private const string c_endTimeElement = "end";
        private const string c_xAttribute = "x";
        private const string c_yAttribute = "y";
        private const string c_zAttribute = "z";
        #endregion
        #region Properties
        public Vector3f Position
        {
            get;
            private set;
        }

        public Quaternionf Rotation
        {
            get;
            private set;
        }

        public Matrix34f Transform
        {
            get;
            private set;
        }

        /// <summary>
        /// Source file name this spawn point was pulled off of
        /// </summary>
        public string SourceFile
        {
            get;
            private set;
        }

        /// <summary>
        /// Spawn type for this spawn point.
        /// </summary>
        public string SpawnType
        {
            get;
            private set;
        }

        /// <summary>
        /// Group name for this spawn point.
        /// </summary>
        public string SpawnGroup
        {
            get;
            private set;
        }

        /// <summary>
        /// Model set name for this spawn point.
        /// </summary>
        public string ModelSet
        {
            get;
            private set;
        }

        /// <summary>
        /// Availability mode for this spawn point.
        /// </summary>
        public SpawnPointAvailableModes? AvailabilityMode
        {
            get;
            private set;
        }

        /// <summary>
        /// Start time for this spawn point.
        /// </summary>
        public int? StartTime
        {
            get;
            private set;
        }

        /// <summary>
        /// End time for this spawn point.
        /// </summary>
        public int? EndTime
        {
            get;
            private set;
        }

        /// <summary>
        /// Scene archetype definition for this spawn point. This is probably an IDE with a
        /// "coordoverrides" parameter for the spawn point position.
        /// </summary>
        public ISimpleMapArchetype Archetype
        {
            get;
            private set;
        }
        #endregion //Properties

        #region Constructor(s)
        /// <summary>
        /// When the object has a parent, Position is the parent translation minus the object
        /// translation; for example, parent (10,0,0) and object (3,0,0) give (7,0,0). SourceFile,
        /// SpawnGroup, ModelSet and the times stay null.
        /// </summary>
        public SpawnPoint(ObjectDef sceneObject)
            : base(sceneObject.Name)
        {
            if (sceneObject.Parent != null)
            {
                this.Position = sceneObject.Parent.NodeTransform.Translation - sceneObject.NodeTransform.Translation;
            }
            else
            {
                this.Position = sceneObject.NodeTransform.Translation;
            }

            // The spawn type comes from the object's parameter, with the ParamDefaults value
            // passed as the default.
            this.SpawnType = sceneObject.GetParameter<string>(
                ParamNames.TWODFX_SPAWNPOINT_SPAWNTYPE,
                ParamDefaults.TWODFX_SPAWNPOINT_SPAWNTYPE);

            this.Archetype = null;
        }

        /// <summary>
        /// Works the same as the ObjectDef constructor, but it keeps the supplied archetype instead
        /// of setting it to null.
        /// </summary>
        public SpawnPoint(TargetObjectDef sceneObject, ISimpleMapArchetype archetype)
            : base(sceneObject.Name)
        {
            if (sceneObject.Parent != null)
            {
                this.Position = sceneObject.Parent.NodeTransform.Translation - sceneObject.NodeTransform.Translation;
            }
            else
            {
                this.Position = sceneObject.NodeTransform.Translation;
            }

            this.SpawnType = sceneObject.GetParameter<string>(
                ParamNames.TWODFX_SPAWNPOINT_SPAWNTYPE,
                ParamDefaults.TWODFX_SPAWNPOINT_SPAWNTYPE);

            this.Archetype = archetype;
        }

        /// <summary>
        /// No base constructor argument is passed, so the name is not set from the XML. tables is
        /// only dereferenced when a numeric fallback element is present, so it may be null only for
        /// XML that uses the text elements.
        /// </summary>
        public SpawnPoint(XElement xmlElem, string sourceFile, SpawnPointLookupTables tables)
        {
            this.SourceFile = sourceFile;

            XElement positionElem = xmlElem.Element(c_positionElement);
            if (positionElem == null)
            {
                positionElem = xmlElem.Element(c_oldPositionElement);
            }

            if (positionElem != null)
            {
                XAttribute xa = positionElem.Attribute(c_xAttribute);
                XAttribute ya = positionElem.Attribute(c_yAttribute);
                XAttribute za = positionElem.Attribute(c_zAttribute);
                
                // Position is set only when all three coordinates exist. A partial element leaves
                // Position at its default. Double.Parse throws on a value that is not a number and
                // uses the invariant culture.
                if (xa != null && ya != null && za != null)
                {
                    // Each coordinate is parsed as a double and then narrowed to float.
                    this.Position = new Vector3f(
                        (float)Double.Parse(xa.Value, CultureInfo.InvariantCulture),
                        (float)Double.Parse(ya.Value, CultureInfo.InvariantCulture),
                        (float)Double.Parse(za.Value, CultureInfo.InvariantCulture));
                }
            }

            // A text spawnType element wins. Otherwise the "iType" value is used as an index into
            // the type table.
            XElement spawnTypeElem = xmlElem.Element(c_spawnTypeElement);
            if (spawnTypeElem != null)
            {
                this.SpawnType = spawnTypeElem.Value;
            }
            else
            {
                // If we're saving out "SpawnType()rage__eLocalType" instead of a large string.
                spawnTypeElem = xmlElem.Element("iType");
                if (spawnTypeElem != null)
                {
                    XAttribute value = spawnTypeElem.Attribute("value");
                    if (value != null)
                    {
                        int valueAsInt = 0;
                        // A failed TryParse leaves 0, so a non-numeric value resolves to the first
                        // type name, or to "UNKNOWN" when the table is empty.
                        int.TryParse(value.Value, out valueAsInt);
                        this.SpawnType = tables.GetTypeName(valueAsInt);
                    }
                }
            }

            XElement spawnGroupElem = xmlElem.Element(c_spawnGroupElement);
            if (spawnGroupElem != null)
            {
                this.SpawnGroup = spawnGroupElem.Value;
            }
            else
            {
                // spawnTypeElem is reused here to hold the group fallback element.
                spawnTypeElem = xmlElem.Element("iScenarioGroup");
                if (spawnTypeElem != null)
                {
                    XAttribute value = spawnTypeElem.Attribute("value");
                    if (value != null)
                    {
                        int valueAsInt = 0;
                        int.TryParse(value.Value, out valueAsInt);
                        this.SpawnGroup = tables.GetGroupName(valueAsInt);
                    }
                }
            }

            XElement modelSetElem = xmlElem.Element(c_modelSetElement);
            if (modelSetElem != null)
            {
                this.ModelSet = modelSetElem.Value;
            }
            else
            {
                spawnTypeElem = xmlElem.Element("ModelSetId");
                if (spawnTypeElem != null)
                {
                    XAttribute value = spawnTypeElem.Attribute("value");
                    if (value != null)
                    {
                        int valueAsInt = 0;
                        int.TryParse(value.Value, out valueAsInt);

                        // This relies on SpawnType having been set above. Contains is
                        // case-sensitive, so only a type name holding upper-case "VEHICLE" selects
                        // the vehicle table. A null SpawnType falls through to the ped table.
                        if (this.SpawnType != null && this.SpawnType.Contains("VEHICLE"))
                        {
                            this.ModelSet = tables.GetVehicleModelSetName(valueAsInt);
                        }
                        else
                        {
                            this.ModelSet = tables.GetPedModelSetName(valueAsInt);
                        }
                    }
                }
            }

            XElement availabilityElem = xmlElem.Element(c_availabilityElement);
            SpawnPointAvailableModes availabilityEnum = 
                SpawnPointAvailableModes.Unknown;
            // AvailabilityMode starts as Unknown, so it is never null after this constructor, even
            // when no availability element exists.
            this.AvailabilityMode = SpawnPointAvailableModes.Unknown;
            if (availabilityElem != null)
            {
                // Enum.TryParse is case-sensitive here. It also accepts a numeric string and
                // returns that number as the enum value, even when the number names no member.
                if (Enum.TryParse(availabilityElem.Value, out availabilityEnum))
                {
                    this.AvailabilityMode = availabilityEnum;
                }
                else
                {
                    this.AvailabilityMode = SpawnPointAvailableModes.Unknown;
                }
            }
            else
            {
                availabilityElem = xmlElem.Element("uAvailableInMpSp");
                if (availabilityElem != null)
                {
                    XAttribute checkValue = availabilityElem.Attribute("value");
                    if (checkValue != null)
                    {
                        int valueAsInt = 0;
                        // Only 0, 1 and 2 are mapped. Any other integer, or an unparsable value,
                        // leaves Unknown.
                        if (int.TryParse(checkValue.Value, out valueAsInt))
                        {
                            if (valueAsInt == 0)
                            {
                                this.AvailabilityMode = SpawnPointAvailableModes.Multiplayer_Only;
                            }
                            else if (valueAsInt == 1)
                            {
                                this.AvailabilityMode = SpawnPointAvailableModes.Singleplayer_Only;
                            }
                            else if (valueAsInt == 2)
                            {
                                this.AvailabilityMode = SpawnPointAvailableModes.Multiplayer_And_Singleplayer;
                            }
                        }
                    }
                }
            }

            // Both start elements are read from their "value" attribute and not from element text.
            // A missing attribute or a non-integer value leaves StartTime null.
            XElement startElem = xmlElem.Element(c_startTimeElement);
            this.StartTime = null;
            if (startElem == null)
            {
                startElem = xmlElem.Element("iTimeStartOverride");
            }

            if (startElem != null)
            {
                XAttribute valueAttr = startElem.Attribute("value");
                if (valueAttr != null)
                {
                    string value = valueAttr.Value;
                    int result = -1;
                    if (int.TryParse(value, out result))
                    {
                        this.StartTime = result;
                    }
                }
            }

            // Parse the end time element
            XElement endElem = xmlElem.Element(c_endTimeElement);
            // EndTime follows the same rules as StartTime, using "end" or "iTimeEndOverride".
            this.EndTime = null;
            if (endElem == null)
            {
                endElem = xmlElem.Element("iTimeEndOverride");
            }

            if (endElem != null)
            {
                XAttribute valueAttr = endElem.Attribute("value");
                if (valueAttr != null)
                {
                    string value = valueAttr.Value;
                    int result = -1;
                    if (int.TryParse(value, out result))
                    {
                        this.EndTime = result;
                    }
                }
            }
        }

        /// <summary>
        /// Every property keeps its default. Values arrive later through LoadStatsFromDatabase.
        /// </summary>
        public SpawnPoint(string name)
            : base(name)
        {
        }

        public SpawnPoint(string name, ISimpleMapArchetype archetype)
            : base(name)
        {
            this.Archetype = archetype;
        }
        #endregion // Constructor(s)

        /// <summary>
        /// Overwrites every property except Rotation, Transform and Archetype, including with null
        /// values from the DTO.
        /// </summary>
        public void LoadStatsFromDatabase(SpawnPointStatDto dto)
        {
            this.Position = dto.Position;
            this.SourceFile = dto.SourceFile;
            this.SpawnType = dto.SpawnType;
            this.SpawnGroup = dto.SpawnGroup;
            this.ModelSet = dto.ModelSet;
            this.AvailabilityMode = dto.AvailabilityMode;
            this.StartTime = dto.StartTime;
            this.EndTime = dto.EndTime;
        }
    } // SpawnPoint
} // LORVIVIO.Model.Asset
