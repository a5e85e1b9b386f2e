/*
 * Steers data contract serialization of log callback messages. For LoggableMessageCode, and for
 * any base type or interface it is assignable to, it writes the type's full name under a fixed
 * namespace. Every other type, and every name being resolved on the receiving side, is passed to
 * the known-type resolver.
 */
using System;
using System.Runtime.Serialization;
using System.Xml;

namespace LORVIVIO.Base.Logging.CallbackService
{
    internal class LogCallbackIpcServiceDataContractResolver : DataContractResolver
    {
        public LogCallbackIpcServiceDataContractResolver()
            : base()
        {
        }

        #region Overrides

        public override bool TryResolveType(
            Type type,
            Type declaredType,
            DataContractResolver knownTypeResolver,
            out XmlDictionaryString typeName,
            out XmlDictionaryString typeNamespace)
        {
            // IsAssignableFrom is true when type is LoggableMessageCode itself or one of its base
            // types or interfaces, not when type derives from it.
            if (type.IsAssignableFrom(typeof(LoggableMessageCode)))
            {
                XmlDictionary dictionary = new XmlDictionary();
                // type.ToString() gives the namespace-qualified name. A new dictionary is created
                // on every call, so the strings are not shared between calls.
                typeName = dictionary.Add(type.ToString());
                typeNamespace = dictionary.Add("LORVIVIO.Base.Logging");
                return true;
            }
            else
            {
                // Passes null as the resolver argument of the inner call.
                return knownTypeResolver.TryResolveType(type, declaredType, null, out typeName, out typeNamespace);
            }
        }

        public override Type ResolveName(
            string typeName,
            string typeNamespace,
            Type declaredType,
            DataContractResolver knownTypeResolver)
        {
            // Deserialization is not special-cased; all name-to-type mapping comes from the
            // known-type resolver.
            return knownTypeResolver.ResolveName(typeName, typeNamespace, declaredType, knownTypeResolver);
        }

        #endregion
    }
}
