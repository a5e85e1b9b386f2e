using System.Runtime.Serialization;

namespace LORVIVIO.Rag.Contracts.Data
{
    /// <summary>
    /// A keyboard event sent to the game.
    /// </summary>
    [DataContract]
    public enum KeyboardEvent
    {
        [EnumMember]
        KeyDown,

        [EnumMember]
        KeyUp
    } // KeyboardEvent

} // LORVIVIO.Rag.Contracts.Data namespace
