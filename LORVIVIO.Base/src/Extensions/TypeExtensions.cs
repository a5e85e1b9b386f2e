using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace LORVIVIO.Base.Extensions
{
    /// <summary>
    /// System.Type extension methods for collection types.
    /// </summary>
    public static class TypeExtensions
    {
        #region Extensions
        /// <summary>
        /// Whether the type is a collection: it implements IEnumerable and is not a string.
        /// </summary>
        public static bool IsEnumerableType(this Type type)
        {
            return type != typeof(String) && typeof(IEnumerable).IsAssignableFrom(type);
        }

        /// <summary>
        /// Whether the type is a dictionary: it implements IDictionary or IDictionary&lt;TKey, TValue&gt;.
        /// </summary>
        public static bool IsDictionaryType(this Type type)
        {
            return typeof(IDictionary).IsAssignableFrom(type) || GetGenericInterface(type, typeof(IDictionary<,>)) != null;
        }

        /// <summary>
        /// Element type of a collection type (T of IEnumerable&lt;T&gt;, or of an array); object for
        /// a non-generic collection.
        /// </summary>
        /// <exception cref="ArgumentException">If the type is not a collection.</exception>
        public static Type GetEnumerableParameterType(this Type type)
        {
            if (type.IsArray)
                return type.GetElementType();

            Type enumerable = GetGenericInterface(type, typeof(IEnumerable<>));
            if (enumerable != null)
                return enumerable.GetGenericArguments()[0];

            if (typeof(IEnumerable).IsAssignableFrom(type))
                return typeof(Object);

            throw new ArgumentException(String.Format("{0} is not a collection type.", type), "type");
        }

        /// <summary>
        /// Key and value types of a dictionary type.
        /// </summary>
        /// <exception cref="ArgumentException">If the type is not a generic dictionary.</exception>
        public static void GetDictionaryParametersType(this Type type, out Type keyType, out Type valueType)
        {
            Type dictionary = GetGenericInterface(type, typeof(IDictionary<,>));
            if (dictionary == null)
                throw new ArgumentException(String.Format("{0} is not a generic dictionary type.", type), "type");

            Type[] arguments = dictionary.GetGenericArguments();
            keyType = arguments[0];
            valueType = arguments[1];
        }
        #endregion // Extensions

        #region Private Methods
        /// <summary>
        /// The constructed generic interface of the definition that the type is or implements; null if none.
        /// </summary>
        private static Type GetGenericInterface(Type type, Type genericDefinition)
        {
            if (type.IsGenericType && type.GetGenericTypeDefinition() == genericDefinition)
                return type;

            return type.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == genericDefinition);
        }
        #endregion // Private Methods
    }
}
