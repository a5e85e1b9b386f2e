/*
 * Maps Vector2 to an embedded BSON document whose X and Y are stored as doubles and read back as
 * floats. Reads take the fields by name in a fixed order, so a document with its fields in another
 * order or under other names makes the reader throw.
 */
using MongoDB.Bson.IO;
using MongoDB.Bson.Serialization;
using MongoDB.Bson.Serialization.Serializers;
using LORVIVIO.Math;

namespace LORVIVIO.TechArt.Interop.MongoDB.Serializers
{
    public class Vector2Serializer : SerializerBase<Vector2>
    {
        public override Vector2 Deserialize(BsonDeserializationContext context, BsonDeserializationArgs args)
        {
            context.Reader.ReadStartDocument();
            // The cast narrows the stored double to float, so precision beyond float is lost on
            // the way back.
            float x = (float)context.Reader.ReadDouble("X");
            float y = (float)context.Reader.ReadDouble("Y");
            context.Reader.ReadEndDocument();
            return new Vector2(x, y);
        }

        public override void Serialize(BsonSerializationContext context, BsonSerializationArgs args, Vector2 value)
        {
            context.Writer.WriteStartDocument();
            context.Writer.WriteDouble("X", value.X);
            context.Writer.WriteDouble("Y", value.Y);
            context.Writer.WriteEndDocument();
        }
    }
}
