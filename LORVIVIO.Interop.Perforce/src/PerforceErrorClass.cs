namespace LORVIVIO.Interop.Perforce
{
    /// <summary>
    /// Error list class
    /// </summary>
    /// <see cref="https://www.perforce.com/manuals/versioncontrol/Content/PerforceManuals/p4_error_list.html"/>
    public enum PerforceErrorClass
    {
        /// <summary>
        /// N/A
        /// </summary>
        None = 0,
        /// <summary>
        /// A command usage error.
        /// </summary>
        Usage = 1,
        /// <summary>
        /// An unknown error type.
        /// </summary>
        Unknown = 2,
        /// <summary>
        /// The command was ignored in the context it was given (for example, 
        /// using the-m option and specifying multiple client names).
        /// </summary>
        Context = 3,
        /// <summary>
        /// An illegal operation relative to Perforce (for instance, making a 
        /// directory under <see cref="DepotPath"/>).
        /// </summary>
        Illegal = 4,
        /// <summary>
        /// Not implemented.
        /// </summary>
        NotYet = 5,
        /// <summary>
        /// Prohibited by your protection level.
        /// </summary>
        Protect = 6,
        /// <summary>
        /// Values jump from 6 to 17 and then run 33 to 39; the numbers must stay fixed because they
        /// are compared with codes the server reports.
        /// </summary>
        Empty = 17,
        /// <summary>
        /// The Internal values form a contiguous block from 33 through 39.
        /// </summary>
        InternalFault = 33,
        InternalClient = 34,
        InternalAdmin = 35,
        InternalConfig = 36,
        InternalUpgrade = 37,
        InternalCommunications = 38,
        InternalTooBig = 39,
    }
} // LORVIVIO.Interop.Perforce namespace
