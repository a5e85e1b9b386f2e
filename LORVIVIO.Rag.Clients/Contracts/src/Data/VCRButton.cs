using System.Runtime.Serialization;

namespace LORVIVIO.Rag.Contracts.Data
{
    /// <summary>
    /// The controls of a RAG VCR widget.
    /// </summary>
    [DataContract]
    public enum VCRButton
    {
        [EnumMember]
        GoToStart,

        [EnumMember]
        StepBackward,

        [EnumMember]
        PlayBackward,

        [EnumMember]
        Pause,

        [EnumMember]
        PlayForward,

        [EnumMember]
        StepForward,

        [EnumMember]
        GoToEnd
    } // VCRButton

} // LORVIVIO.Rag.Contracts.Data namespace
