namespace LORVIVIO.Base
{
    /// <summary>
    /// The units a <see cref="DataSize"/> can be shown in; each is 1024 times the one before.
    /// </summary>
    public enum DataSizeUnits
    {
        /// <summary>
        /// Bytes.
        /// </summary>
        Bytes = 0,

        /// <summary>
        /// Kilobytes (1024 bytes).
        /// </summary>
        Kilobytes = 1,

        /// <summary>
        /// Megabytes (1024 kilobytes).
        /// </summary>
        Megabytes = 2,

        /// <summary>
        /// Gigabytes (1024 megabytes).
        /// </summary>
        Gigabytes = 3,

        /// <summary>
        /// Terabytes (1024 gigabytes).
        /// </summary>
        Terabytes = 4,
    } // LORVIVIO.Base.DataSizeUnits {Enum}
} // LORVIVIO.Base {Namespace}
