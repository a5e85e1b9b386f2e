/*
 * Full snapshot of an item stored by Add or SaveMajor. It carries the writer's client key, a
 * description and an ObjectId whose timestamp dates the save.
 */
using MongoDB.Bson;

namespace LORVIVIO.TechArt.Interop.MongoDB
{
    public class VersionedItemEditRecord<T>
    {
        public VersionedCollectionClient Client
        {
            get
            {
                // Null when ClientKey is null or empty.
                return VersionedCollectionClient.Parse(this.ClientKey);
            }
        }

        public string ClientKey
        {
            get;
            internal set;
        }

        public string Description
        {
            get;
            internal set;
        }

        public ObjectId Id
        {
            get;
            internal set;
        }

        public T Item
        {
            get;
            internal set;
        }

        internal VersionedItemEditRecord()
        {
        }
    }
}
