using LORVIVIO.Base.Attributes;
using System.Linq;
using System.Runtime.Serialization;

namespace LORVIVIO.Interop.Microsoft.VisualStudio
{
    /// <summary>
    /// Enumeration describing the different Microsoft visual studio versions
    /// we support from within our tools.
    /// </summary>
    /// In the case where we need version specific binaries LORVIVIO.Configuration
    /// is going to need reworking to take these into account.
    [DataContract]
    public enum VisualStudioVersion
    {
        /// <summary>
        /// The undefined version.
        /// </summary>
        [EnumMember]
        Unknown = 0,

        /// <summary>
        /// Visual studio 2005
        /// </summary>
        [EnumMember]
        VS2005 = 1,

        /// <summary>
        /// Visual studio 2008
        /// </summary>
        [EnumMember]
        VS2008 = 2,

        /// <summary>
        /// Visual studio 2010
        /// </summary>
        [EnumMember]
        VS2010 = 3,

        /// <summary>
        /// Visual studio 2012
        /// </summary>
        [EnumMember]
        VS2012 = 4,

        /// <summary>
        /// Visual studio 2013
        /// </summary>
        [EnumMember]
        VS2013 = 5,

        /// <summary>
        /// Visual studio 2015
        /// </summary>
        [EnumMember]
        VS2015 = 6,

        /// <summary>
        /// Visual studio 2017
        /// </summary>
        [EnumMember]
        VS2017 = 7,
    } // VisualStudioVersion
} // LORVIVIO.Interop.Microsoft.VisualStudio
