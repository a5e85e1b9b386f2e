/*
 * Registers types by full name, writes that name under the "_type" element as each document's
 * discriminator, and on reading looks that element up to choose the concrete type to deserialize.
 * Types come from a whole assembly or from AddType calls.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using MongoDB.Bson;
using MongoDB.Bson.IO;
using MongoDB.Bson.Serialization.Conventions;

namespace LORVIVIO.TechArt.Interop.MongoDB
{
    public class TypeDiscriminatorConvention : IDiscriminatorConvention
    {
        #region Private Fields
        private readonly Dictionary<String, Type> _typeDictionary;
        #endregion // Private Fields

        #region Public Properties
        public String ElementName => "_type";
        #endregion // Public Properties

        #region Public Methods
        /// <summary>
        /// Constructor
        /// </summary>
        public TypeDiscriminatorConvention(Assembly assembly)
        {
            _typeDictionary = new Dictionary<String, Type>();
            foreach (Type type in assembly.GetTypes())
            {
                AddType(type);
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public TypeDiscriminatorConvention()
        {
            _typeDictionary = new Dictionary<String, Type>();
        }

        /// <summary>
        /// Add a type
        /// </summary>
        public void AddType(Type type)
        {
            // Dictionary.Add throws on a duplicate full name, so registering the same type twice
            // fails.
            _typeDictionary.Add(type.FullName, type);
        }
        #endregion // Public Methods

        #region IDiscriminatorConvention Methods
        public Type GetActualType(IBsonReader bsonReader, Type nominalType)
        {
            // A document with no "_type" element deserializes as the nominal type.
            Type actualType = nominalType;
            // Reading ahead consumes the document, so the reader is rewound to this bookmark
            // before returning and the serializer then starts from the document's beginning.
            BsonReaderBookmark bookmark = bsonReader.GetBookmark();
            bsonReader.ReadStartDocument();
            if (bsonReader.FindElement(ElementName))
            {
                String discriminator = bsonReader.ReadString();
                // A name that was never registered throws KeyNotFoundException here.
                actualType = _typeDictionary[discriminator];
            }
            bsonReader.ReturnToBookmark(bookmark);
            return actualType;
        }

        public BsonValue GetDiscriminator(Type nominalType, Type actualType)
        {
            // This full name is exactly the key GetActualType looks up when reading.
            return actualType.FullName;
        }
        #endregion // IDiscriminatorConvention Methods
    }
} // LORVIVIO.TechArt.Interop.MongoDB namespace
