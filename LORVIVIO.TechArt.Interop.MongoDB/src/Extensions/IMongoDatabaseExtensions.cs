/*
 * Drops both collections a VersionedCollection uses: the main collection called name, then its
 * snapshot companion name + ".EditRecords", both with the same token.
 */
using System.Threading;
using MongoDB.Driver;

namespace LORVIVIO.TechArt.Interop.MongoDB.Extensions
{
    public static class IMongoDatabaseExtensions
    {
        public static void DropVersionedCollection(this IMongoDatabase database, string name, CancellationToken cancellationToken = default(CancellationToken))
        {
            database.DropCollection(name, cancellationToken);
            database.DropCollection(name + ".EditRecords", cancellationToken);
        }
    }
}
