using System.Runtime.Serialization;

namespace LORVIVIO.Rag.Contracts.Data
{
    /// <summary>
    /// A mouse event sent to the game.
    /// </summary>
    [DataContract]
    public enum MouseEvent
    {
        [EnumMember]
        Move,

        [EnumMember]
        LeftButtonDown,

        [EnumMember]
        LeftButtonUp,

        [EnumMember]
        RightButtonDown,

        [EnumMember]
        RightButtonUp,

        [EnumMember]
        MiddleButtonDown,

        [EnumMember]
        MiddleButtonUp,

        [EnumMember]
        Wheel
    } // MouseEvent

} // LORVIVIO.Rag.Contracts.Data namespace
