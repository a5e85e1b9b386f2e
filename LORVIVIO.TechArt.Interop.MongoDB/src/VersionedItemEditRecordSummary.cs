/*
 * Light entry kept in an item's EditRecordSummaries. It holds the snapshot's ObjectId, description
 * and writer key, but not the item value.
 */
using MongoDB.Bson;

namespace LORVIVIO.TechArt.Interop.MongoDB
{
    public class VersionedItemEditRecordSummary
    {
        public VersionedCollectionClient Client
        {
            get
            {
                // Parsed from ClientKey and cached per key string; null for an empty key.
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

        internal VersionedItemEditRecordSummary()
        {
        }
    }
}
