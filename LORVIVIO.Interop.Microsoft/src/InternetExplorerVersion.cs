using System.Runtime.Serialization;

namespace LORVIVIO.Interop.Microsoft
{
    /// <summary>
    /// Defines the potential version of the internet explorer browser.
    /// </summary>
    /// http://msdn.microsoft.com/en-us/library/ee330720(v=vs.85).aspx
    [DataContract]
    public enum InternetExplorerVersion
    {
        /// <summary>
        /// Sets Internet Explorer 7 Compatibility mode without a DOCTYPE directive.
        /// </summary>
        [EnumMember]
        Default = 0,

        /// <summary>
        /// Sets the Internet Explorer 7 Compatibility mode.
        /// </summary>
        [EnumMember]
        IE7 = 7000,

        /// <summary>
        /// Sets the Internet Explorer 8 browser mode when a DOCTYPE directive is present.
        /// </summary>
        [EnumMember]
        IE8DocType = 8000,

        /// <summary>
        /// Sets the most advanced level of functionality supported by Internet Explorer.
        /// </summary>
        [EnumMember]
        IE8 = 8888,

        /// <summary>
        /// Sets the Internet Explorer 9 browser mode when a DOCTYPE directive is present.
        /// </summary>
        [EnumMember]
        IE9DocType = 9000,

        /// <summary>
        /// Sets the most advanced level of functionality supported by Internet Explorer.
        /// </summary>
        [EnumMember]
        IE9 = 9999,

        /// <summary>
        /// Sets the Internet Explorer 10 browser mode when a DOCTYPE directive is present.
        /// </summary>
        [EnumMember]
        IE10DocType = 10000,

        /// <summary>
        /// Sets the most advanced level of functionality supported by Internet Explorer.
        /// </summary>
        [EnumMember]
        IE10 = 10001,
    }
} // LORVIVIO.Interop.Microsoft namespace
