using System.Runtime.Serialization;
using LORVIVIO.Base.Attributes;

namespace LORVIVIO.Interop.Microsoft.Office.Lync
{
    /// <summary>
    /// Defines the different Microsoft office Lync version released.
    /// </summary>
    public enum LyncVersion
    {
        /// <summary>
        /// Value representing no class type.
        /// </summary>
        [EnumMember]
        None = 0,

        /// <summary>
        /// Lync 2010 version.
        /// </summary>
        [EnumMember]
        [FieldDisplayName("Lync 2010")]
        [RegistryKey(@"Software\IM Providers\Communicator", true)]
        Lync2010 = 1,
        
        /// <summary>
        /// Lync 2013 version.
        /// </summary>
        [EnumMember]
        [FieldDisplayName("Lync 2013")]
        [RegistryKey(@"Software\IM Providers\Lync", true)]
        Lync2013 = 2
    } // LyncVersion
} // LORVIVIO.Interop.Microsoft.Office.Lync namespace
