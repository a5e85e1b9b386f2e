using System;
using System.Linq;
using LORVIVIO.Base.Attributes;
using LORVIVIO.Base.ConfigParser;
using LORVIVIO.Pipeline.Core;

namespace LORVIVIO.SceneXml
{
    #region SceneType
    /// <summary>
    /// Scene type enumeration.
    /// </summary>
    public enum SceneType
    {
        /// <summary>
        /// Unknown Scene Type
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Prop Scene Type
        /// </summary>
        [XmlConstant("props")]
        EnvironmentProps = 1,

        /// <summary>
        /// Interior Scene Type
        /// </summary>
        [XmlConstant("interior")]
        EnvironmentInterior = 2,

        /// <summary>
        /// Container (Map Section) Scene Type
        /// </summary>
        [XmlConstant("map_container")]
        EnvironmentContainer = 3,

        /// <summary>
        /// Container LOD (Map Section) Scene Type
        /// </summary>
        [XmlConstant("lod_container")]
        EnvironmentContainerLod = 4,

        /// <summary>
        /// Container Occlusion (Map Section) Scene Type
        /// </summary>
        [XmlConstant("occl_container")]
        EnvironmentContainerOcclusion = 5,

        /// <summary>
        /// Map combine Scene Type
        /// </summary>
        [XmlConstant("map_combine")]
        EnvironmentCombine = 6,

        /// <summary>
        /// Vehicle Scene Type
        /// </summary>
        [XmlConstant("vehicle")]
        Vehicle = 7,

        /// <summary>
        /// Character Scene Type
        /// </summary>
        [XmlConstant("character")]
        Character = 8,

        /// <summary>
        /// Weapon Scene Type
        /// </summary>
        [XmlConstant("weapon")]
        Weapon = 9,

        /// <summary>
        /// Generic RPF Scene Type (objects packed into their own RPF, outside any map section)
        /// </summary>
        [XmlConstant("generic_rpf")]
        GenericRpf = 10,
    }
    #endregion // SceneType

    #region LoadOptions
    /// <summary>
    /// Load option enumeration.
    /// </summary>
    [Flags]
    public enum LoadOptions
    {
        /// <summary>
        /// Don't load anything
        /// </summary>
        None = 0,

        /// <summary>
        /// Load objects?
        /// </summary>
        Objects = (1 << 1),

        /// <summary>
        /// Load materials?
        /// </summary>
        Materials = (1 << 2),

        /// <summary>
        /// Load scene statistics?
        /// </summary>
        Statistics = (1 << 3),

        /// <summary>
        /// Load what map export reads: objects and materials.
        /// </summary>
        Export = Objects | Materials,

        /// <summary>
        /// Read the scene file as one stream, start to end.
        /// </summary>
        Stream = (1 << 4),

        /// <summary>
        /// Load everything possible?
        /// </summary>
        All = (1 << 24) - 1,
    }
    #endregion // LoadOptions

    #region SceneCollectionLoadOption
    /// <summary>
    /// Flags for configuring the scene collection loading process.
    /// </summary>
    [Flags]
    public enum SceneCollectionLoadOption : uint
    {
        /// <summary>
        /// Don't load anything.
        /// </summary>
        None = 0,

        /// <summary>
        /// Load props scenes
        /// </summary>
        Props = (1 << 0),

        /// <summary>
        /// Load interior scenes
        /// </summary>
        Interiors = (1 << 1),

        /// <summary>
        /// Load only the scenes asked for; no props or interior scenes up front
        /// </summary>
        TopLevelOnly = (1 << 2),

        /// <summary>
        /// Load the scenes that streamed map sections reference: props and interiors
        /// </summary>
        StreamedIn = Props | Interiors,

        /// <summary>
        /// Load all types of scene
        /// </summary>
        All = ((uint) 0xFFFFFFFF),
    }
    #endregion // SceneCollectionLoadOption

    #region ObjAttributeValues
    /// <summary>
    /// Object attribute values 
    /// </summary>
    public enum ObjAttributeValues
    {
        #region Values
        /// <summary>
        /// Unknown attribute value
        /// </summary>
        None = 0,

        /// <summary>
        /// No longer valid attribute value
        /// </summary>
        UNUSED_1,

        /// <summary>
        /// Ladder object
        /// </summary>
        Is_Ladder,

        /// <summary>
        /// Traffic light object
        /// </summary>
        Is_Traffic_Light,

        /// <summary>
        /// Attribute values are positional with no explicit numbers, so inserting or removing a
        /// member renumbers every later value. This member has no summary.
        /// </summary>
        Bendy_Plant,

        /// <summary>
        /// Garage door object
        /// </summary>
        Is_Garage_Door,
        
        /// <summary>
        /// Positional value; keep its place so stored attribute codes still map to the same member.
        /// </summary>
        Water_Level,

        /// <summary>
        /// Normal door object
        /// </summary>
        Is_Normal_Door,

        /// <summary>
        /// Sliding door object
        /// </summary>
        Is_Sliding_Door,

        /// <summary>
        /// Barrier object
        /// </summary>
        Is_Barrier,

        /// <summary>
        /// Sliding door vertical object
        /// </summary>
        Is_Sliding_Door_Vertical,

        /// <summary>
        /// Positional value; its number follows from its position after the values above it.
        /// </summary>
        Noisy_Bush,

        /// <summary>
        /// Railway barrier door object
        /// </summary>
        Is_Railway_Barrier_Door,

        /// <summary>
        /// No longer valid attribute value
        /// </summary>
        UNUSED_13,

        /// <summary>
        /// No longer valid attribute value
        /// </summary>
        UNUSED_14,

        /// <summary>
        /// No longer valid attribute value
        /// </summary>
        UNUSED_15,

        /// <summary>
        /// No longer valid attribute value
        /// </summary>
        UNUSED_16,

        /// <summary>
        /// No longer valid attribute value
        /// </summary>
        UNUSED_17,

        /// <summary>
        /// No longer valid attribute value
        /// </summary>
        UNUSED_18,

        /// <summary>
        /// No longer valid attribute value
        /// </summary>
        UNUSED_19,

        /// <summary>
        /// No longer valid attribute value
        /// </summary>
        UNUSED_20,

        /// <summary>
        /// No longer valid attribute value
        /// </summary>
        UNUSED_21,

        /// <summary>
        /// No longer valid attribute value
        /// </summary>
        UNUSED_22,

        /// <summary>
        /// No longer valid attribute value
        /// </summary>
        UNUSED_23,

        /// <summary>
        /// No longer valid attribute value
        /// </summary>
        UNUSED_24,

        /// <summary>
        /// No longer valid attribute value
        /// </summary>
        UNUSED_25,

        /// <summary>
        /// No longer valid attribute value
        /// </summary>
        UNUSED_26,

        /// <summary>
        /// No longer valid attribute value
        /// </summary>
        UNUSED_27,

        /// <summary>
        /// Rubbish object
        /// </summary>
        Rubbish,

        /// <summary>
        /// Rubbish only on bin day object
        /// </summary>
        Rubbish_Only_On_Bin_Day,

        /// <summary>
        /// Clock 
        /// </summary>
        Clock,

        /// <summary>
        /// Tree (with LOD map and cabinet)
        /// </summary>
        Tree,

        /// <summary>
        /// Street light
        /// </summary>
        Street_Light,
        #endregion // Values
    }
    #endregion // ObjAttributeValues

    #region RsWindDisturbance
    /// <summary>
    /// Wind disturbance types
    /// </summary>
    public enum RsWindDisturbance
    {
        /// <summary>
        /// Tangental sphere disturbance
        /// </summary>
        Hemisphere = 0,
    }
    #endregion // RsWindDisturbance

    #region LadderMaterialTypes
    /// <summary>
    /// Ladder material types enumeration.
    /// </summary>
    public enum LadderMaterialTypes
    {
        #region Constants

        /// <summary>
        /// Fit to a metal ladder which has its top only under the player 
        /// and which is away from walls such that the player can climb 
        /// to either side
        /// </summary>
        METAL_SOLID_LADDER = 0x01,

        /// <summary>
        /// Fit to a ladder which has its top under the player and which 
        /// players climb up by latching to the sides of the ladder 
        /// rather than climbing it from the front
        /// </summary>
        METAL_LIGHT_LADDER = 0x02,

        /// <summary>
        /// Fit to ladders which have only metal three-sided grids, and which 
        /// players must climb via the top of the ladder.
        /// </summary>
        WOODEN_LADDER = 0x03,

        /// <summary>
        /// last type placeholder.
        /// </summary>
        LAST = 0x04
        #endregion
    }
    #endregion // LadderMaterialTypes
} // LORVIVIO.SceneXml namespace
