/*
 * Controls DataObject values whose concrete type is named in the XML. A static constructor runs
 * once per closed generic type and collects TObject and its subclasses from the loaded assemblies.
 * It compiles a parameterless factory for each non-abstract one, keyed by its full name with dots
 * replaced by double underscores. Reading picks a factory from the element's type attribute and
 * lets the new object read itself. Hashing, copying, locking, default checks and writing are
 * handed to the object itself, and null passes through.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using LORVIVIO.Base.Extensions;
using LORVIVIO.TechArt.Data.Exceptions;
using LORVIVIO.TechArt.Interfaces;
using LORVIVIO.TechArt.Extensions;
using LORVIVIO.TechArt.Utilities;
using System.Linq.Expressions;
using System.Reflection;

namespace LORVIVIO.TechArt.Data
{
    public class DataControllerObject<TObject, TObjectReadOnly> : DataController<TObject, TObjectReadOnly>
        where TObject : DataObject, TObjectReadOnly, IDeepCopyable<TObject>
    {
        private static string BaseTypeDiscriminator { get; }
        private static Dictionary<string, Func<TObject>> KnownTypeActivatorDictionary { get; }

        static DataControllerObject()
        {
            Type baseType = typeof(TObject);
            // With dots replaced, a type named A.B.C is looked up as A__B__C.
            BaseTypeDiscriminator = baseType.FullName.Replace(".", "__");

            HashSet<Type> knownTypes = new HashSet<Type> { baseType };
            // Only assemblies already loaded when this runs are scanned, so a subclass in an
            // assembly loaded later gets no factory.
            knownTypes.AddRange(TypeUtilities.GetSubClassesOf(baseType, false, System.AppDomain.CurrentDomain.GetAssemblies()));

            KnownTypeActivatorDictionary = new Dictionary<string, Func<TObject>>();
            foreach (Type knownType in knownTypes)
            {
                if (!knownType.IsAbstract)
                {
                    // GetConstructor with Type.EmptyTypes finds only a public parameterless
                    // constructor. Types without one get no factory and cannot be read.
                    ConstructorInfo constructor = knownType.GetConstructor(Type.EmptyTypes);
                    if(constructor != null)
                    {
                        // Faster execution time than CreateInstance(), fast access to constructor call
                        Expression<Func<TObject>> expr = Expression.Lambda<Func<TObject>>(Expression.New(constructor));
                        KnownTypeActivatorDictionary[knownType.FullName.Replace(".", "__")] = expr.Compile();
                    }
                }
            }
        }

        public DataControllerObject() : base(null){}
        public override void Hash(TObject value, HashStream hashStream) => value?.Hash(hashStream);

        public override TObjectReadOnly AsReadOnly(TObject value) => value;

        public override TObject DeepCopy(TObject value) => value?.DeepCopy();

        public override bool InDefaultState(TObject value)
        {
            if (value == null)
            {
                return true;
            }
            return value.InDefaultState();
        }

        public override void Lock(TObject value) => value?.Lock();

        #region MetaDeserialize

        public override TObject MetaDeserialize(XElement unparsed)
        {
            // With no type attribute, the base type's discriminator is used.
            unparsed.TryGetAttributeValue("type", out string typeDiscriminator, BaseTypeDiscriminator);

            if(!KnownTypeActivatorDictionary.ContainsKey(typeDiscriminator))
            {
                // temporary hack to reuse old transform asset definitions from other instances of the TransformPipeline
                (string fullType, string shortType)[] knownPrefixFixes =
                {
                    ("LORVIVIO__TechArt__Terrain__Pipeline2__", "LORVIVIO__TechArt__Terrain__Pipeline__"),
                    ("LORVIVIO__TechArt__Terrain__Pipeline2__", "LORVIVIO__TechArt__Pipeline__"),
                };

                // Each pair replaces its first prefix with its second in the discriminator. The
                // first result that names a known type is used; if none does, the read throws
                // TypeDiscriminatorInvalidException.
                foreach((string fullType, string shortType) in knownPrefixFixes)
                {
                    string fixedType = typeDiscriminator.Replace(fullType, shortType);
                    if (KnownTypeActivatorDictionary.ContainsKey(fixedType))
                    {
                        typeDiscriminator = fixedType;
                        break;
                    }
                }

                if (!KnownTypeActivatorDictionary.ContainsKey(typeDiscriminator))
                    throw new TypeDiscriminatorInvalidException(typeDiscriminator);
            }

            TObject deserializedObject = KnownTypeActivatorDictionary[typeDiscriminator]();
            // The new object reads its data from the same element that carries its type attribute.
            deserializedObject.MetaDeserialize(unparsed);
            return deserializedObject;
        }
        #endregion // Deserialize

        #region MetaSerialize

        public override XElement MetaSerialize(TObject value, bool serializeDefaultValues, uint indentation) =>
            value?.MetaSerialize(serializeDefaultValues, indentation);
        #endregion //MetaSerialize
    }
}
