/*
 * Defines two file kinds that data contract serialization can write by name.
 */
using System.Runtime.Serialization;


namespace LORVIVIO.Platform
{
    [DataContract]
    public enum IndependentFileType
    {
        [EnumMember]
        ProcessorParameterXML,
        [EnumMember]
        SceneXML,
    } // IndependentFileType 
}
