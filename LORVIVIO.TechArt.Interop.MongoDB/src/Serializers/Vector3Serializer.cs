/*
 * Maps Vector3 to an embedded BSON document with X, Y and Z stored as doubles and cast back to
 * float on reading. Serialize and Deserialize must keep the same field names and order, because
 * the reader checks each name in sequence and throws on a mismatch.
 */
using MongoDB.Bson.IO;
using MongoDB.Bson.Serialization;
using MongoDB.Bson.Serialization.Serializers;
using LORVIVIO.Math;

namespace LORVIVIO.TechArt.Interop.MongoDB.Serializers
{
    public class Vector3Serializer : SerializerBase<Vector3>
    {

        public override Vector3 Deserialize(BsonDeserializationContext context, BsonDeserializationArgs args)
        {
            context.Reader.ReadStartDocument();
            float x = (float)context.Reader.ReadDouble("X");
            float y = (float)context.Reader.ReadDouble("Y");
            float z = (float)context.Reader.ReadDouble("Z");
            context.Reader.ReadEndDocument();
            return new Vector3(x, y, z);
        }

        public override void Serialize(BsonSerializationContext context, BsonSerializationArgs args, Vector3 value)
        {
            context.Writer.WriteStartDocument();
            context.Writer.WriteDouble("X", value.X);
            context.Writer.WriteDouble("Y", value.Y);
            context.Writer.WriteDouble("Z", value.Z);
            context.Writer.WriteEndDocument();
        }
    }
}
