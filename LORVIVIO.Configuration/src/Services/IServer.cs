namespace LORVIVIO.Configuration.Services
{
    using System;

    /// <summary>
    /// A named service host from a services configuration file: where it is reached, and the
    /// database its services keep their data in.
    /// </summary>
    public interface IServer : IServiceHostConfig
    {
        /// <summary>
        /// Name of the server entry.
        /// </summary>
        String Name { get; }

        /// <summary>
        /// Connection string of the database the server's services use.
        /// </summary>
        String ConnectionString { get; }
    } // IServer
} // LORVIVIO.Configuration.Services
