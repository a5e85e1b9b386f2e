/*
 * Stores System.Drawing.Color as an "#RRGGBB" hex string and reads it back with
 * ColorTranslator.FromHtml.
 */
using System.Drawing;
using MongoDB.Bson.Serialization;
using MongoDB.Bson.Serialization.Serializers;

namespace LORVIVIO.TechArt.Interop.MongoDB.Serializers
{
    public class ColorSerializer : SerializerBase<System.Drawing.Color>
    {

        public override Color Deserialize(BsonDeserializationContext context, BsonDeserializationArgs args)
        {
            return ColorTranslator.FromHtml(context.Reader.ReadString());
        }

        public override void Serialize(BsonSerializationContext context, BsonSerializationArgs args, Color value)
        {
            // Alpha is not written, so ARGB (128, 255, 0, 16) is saved as "#FF0010" and reads back
            // fully opaque.
            context.Writer.WriteString("#" + value.R.ToString("X2") + value.G.ToString("X2") + value.B.ToString("X2"));
        }
    }
}
