/*
 * Builds a MongoDB connection URL from a server, a user name and a password with MongoUrlBuilder.
 * serverName is parsed as "host" or "host:port".
 */
using MongoDB.Driver;

namespace LORVIVIO.TechArt.Interop.MongoDB.Utilities
{
    public static class ConnectionStringUtilities
    {

        public static string CreateConnectionString(string serverName, string userName, string password)
        {
            MongoUrlBuilder urlBuilder = new MongoUrlBuilder()
            {
                Username = userName,
                Password = password,
                Server = MongoServerAddress.Parse(serverName)
            };
            return urlBuilder.ToMongoUrl().ToString();
        }
    }
}
