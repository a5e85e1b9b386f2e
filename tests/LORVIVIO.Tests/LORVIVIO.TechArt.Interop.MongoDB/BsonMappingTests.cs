using System;
using LORVIVIO.Math;
using LORVIVIO.TechArt.Interop.MongoDB;
using LORVIVIO.TechArt.Interop.MongoDB.Serializers;
using LORVIVIO.TechArt.Interop.MongoDB.Utilities;
using MongoDB.Bson;
using MongoDB.Bson.IO;
using MongoDB.Bson.Serialization;
using Xunit;

namespace LORVIVIO.Tests.TechArtInteropMongoDB
{
    /// <summary>
    /// 149's own mapping of documents, up to the driver call; the collections themselves need a MongoDB
    /// server, which cannot be had here.
    /// </summary>
    public class BsonMappingTests
    {
        public class Shape
        {
            public String Name { get; set; }
        }

        public class Circle : Shape
        {
            public double Radius { get; set; }
        }

        public class Layer
        {
            public String Name { get; set; }

            public String Comment { get; set; }

            public bool CommentInDefaultState()
            {
                return String.IsNullOrEmpty(Comment);
            }
        }

        public class Marker
        {
            public Vector3 Position { get; set; }
        }

        [Fact]
        public void ClassMapSkipsPropertiesInTheirDefaultState()
        {
            BsonClassMap.RegisterClassMap(ClassMapUtilities.Create(typeof(Layer)));

            BsonDocument plain = new Layer { Name = "ground" }.ToBsonDocument();
            BsonDocument commented = new Layer { Name = "ground", Comment = "wet" }.ToBsonDocument();

            Assert.False(plain.Contains("Comment"));
            Assert.Equal("wet", commented["Comment"].AsString);
            Assert.Null(ClassMapUtilities.Create(typeof(Vector3)));
        }

        [Fact]
        public void TypeDiscriminatorPicksTheStoredType()
        {
            TypeDiscriminatorConvention convention = new TypeDiscriminatorConvention();
            convention.AddType(typeof(Circle));
            BsonDocument document = new BsonDocument { { "_type", typeof(Circle).FullName }, { "Name", "c" }, { "Radius", 2.0 } };

            using (BsonDocumentReader reader = new BsonDocumentReader(document))
                Assert.Equal(typeof(Circle), convention.GetActualType(reader, typeof(Shape)));

            document["_type"] = "Unknown.Type";
            using (BsonDocumentReader reader = new BsonDocumentReader(document))
                Assert.Throws<System.Collections.Generic.KeyNotFoundException>(() => convention.GetActualType(reader, typeof(Shape)));
        }

        [Fact]
        public void Vector3IsStoredAsXyzDocument()
        {
            BsonClassMap.RegisterClassMap<Marker>(map => map.MapProperty(m => m.Position).SetSerializer(new Vector3Serializer()));

            BsonDocument document = new Marker { Position = new Vector3(1, 2.5f, -3) }.ToBsonDocument();
            Marker marker = BsonSerializer.Deserialize<Marker>(document);

            Assert.Equal(new BsonDocument { { "X", 1.0 }, { "Y", 2.5 }, { "Z", -3.0 } }, document["Position"].AsBsonDocument);
            Assert.Equal(new Vector3(1, 2.5f, -3), marker.Position);
        }

        [Fact]
        public void ConnectionStringCarriesHostPortAndEscapedCredentials()
        {
            Assert.Equal("mongodb://site%40user:p%3Ass@db.local:27018",
                ConnectionStringUtilities.CreateConnectionString("db.local:27018", "site@user", "p:ss"));
        }
    }
}
