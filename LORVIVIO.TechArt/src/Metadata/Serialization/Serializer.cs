/*
 * Maps objects to XML and back by reflection over public read/write properties. Each value's form
 * is chosen by its type, checked in one fixed order: text types, then scalars, then lists, then
 * attribute structures, then any other object as nested elements. WriteValue decides from each
 * value's runtime type while ReadValue decides from the declared property type, and both follow
 * the same order, so a file written here reads back into the same shape. Deserialize ignores the
 * root element's name; Serialize names the root after the value's runtime type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace LORVIVIO.TechArt.Metadata.Serialization
{
    /// <summary>
    /// Reads and writes the metadata object types as metadata XML: the root element is named after
    /// the type, each member is a child element named after it, strings are element text, lists hold
    /// "Item" elements, and a structure whose members are all numbers or booleans (a tunable such as
    /// Int32Tunable or Vector3Tunable) is written as lower-case attributes on its element
    /// (value="3", x="1" y="2" z="3"). Elements without a matching member are skipped.
    /// </summary>
    public static class Serializer
    {
        #region Constants
        private const String ITEM_ELEMENT = "Item";
        #endregion // Constants

        #region Public Methods
        public static T Deserialize<T>(String filePath)
        {
            using (FileStream stream = File.OpenRead(filePath))
            {
                return Deserialize<T>(stream);
            }
        }

        public static T Deserialize<T>(Stream stream)
        {
            XDocument document = XDocument.Load(stream);
            return (T)ReadValue(typeof(T), document.Root);
        }

        public static void Serialize<T>(String filePath, T value)
        {
            // GetFullPath comes first because a bare file name has no directory part, and
            // CreateDirectory rejects an empty path.
            String directory = Path.GetDirectoryName(Path.GetFullPath(filePath));
            Directory.CreateDirectory(directory);
            XDocument document = new XDocument(new XDeclaration("1.0", "UTF-8", null), WriteValue(value.GetType().Name, value));
            document.Save(filePath);
        }
        #endregion // Public Methods

        #region Private Methods
        private static IEnumerable<PropertyInfo> GetMembers(Type type)
        {
            // Indexers and get-only or set-only properties are left out of both reading and
            // writing.
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0);
        }

        private static bool IsScalar(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            // IsPrimitive covers Boolean, Char and all the numeric types; Decimal is added because
            // it isn't primitive.
            return type.IsPrimitive || type == typeof(Decimal);
        }

        private static bool IsText(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            // DateTime and Guid are handled as text even though they are structures.
            return type == typeof(String) || type.IsEnum || type == typeof(Guid) || type == typeof(DateTime);
        }

        private static bool IsAttributeStructure(Type type)
        {
            // Value types never qualify, and neither does a class without members.
            if (!type.IsClass || type == typeof(String))
            {
                return false;
            }
            List<PropertyInfo> members = GetMembers(type).ToList();
            // A single non-scalar member, such as a String Name, makes the whole class use child
            // elements instead of attributes.
            return members.Count > 0 && members.All(p => IsScalar(p.PropertyType));
        }

        private static Type GetListItemType(Type type)
        {
            if (type.IsArray)
            {
                return type.GetElementType();
            }
            // The type itself is included so that an IList<T> declared as the property type is
            // found as well. List<Int32> and IList<Int32> both give Int32, and a type that isn't a
            // list gives null.
            Type listType = type.GetInterfaces().Concat(new[] { type })
                .FirstOrDefault(t => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IList<>));
            return listType?.GetGenericArguments()[0];
        }

        private static Object ParseText(Type type, String text)
        {
            Type underlying = Nullable.GetUnderlyingType(type) ?? type;
            if (underlying == typeof(String))
            {
                return text;
            }
            if (String.IsNullOrEmpty(text))
            {
                // Empty text gives the default for a plain value type and null for a nullable or
                // reference type: "" read as Int32 gives 0, and read as Int32? gives null.
                return underlying.IsValueType && underlying == type ? Activator.CreateInstance(underlying) : null;
            }
            if (underlying.IsEnum)
            {
                // Parsing ignores case, so "high" parses as High.
                return Enum.Parse(underlying, text.Trim(), true);
            }
            if (underlying == typeof(Guid))
            {
                return Guid.Parse(text.Trim());
            }
            if (underlying == typeof(Boolean))
            {
                return Boolean.Parse(text.Trim());
            }
            // Uses the invariant culture, so "1.5" means one and a half on any machine locale.
            // DateTime and the remaining scalars are converted here.
            return Convert.ChangeType(text.Trim(), underlying, CultureInfo.InvariantCulture);
        }

        private static String FormatText(Object value)
        {
            if (value == null)
            {
                return String.Empty;
            }
            if (value is Boolean)
            {
                // Writes lower case, where Convert.ToString would give True or False.
                return ((Boolean)value) ? "true" : "false";
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static Object ReadValue(Type type, XElement element)
        {
            if (IsText(type))
            {
                return ParseText(type, element.Value);
            }
            if (IsScalar(type))
            {
                XAttribute valueAttribute = element.Attribute("value");
                // Accepts both <Count value="3"/> and <Count>3</Count>.
                return ParseText(type, valueAttribute != null ? valueAttribute.Value : element.Value);
            }

            Type itemType = GetListItemType(type);
            if (itemType != null)
            {
                // Only Item children count; any other children of a list element are skipped.
                List<Object> items = element.Elements(ITEM_ELEMENT).Select(e => ReadValue(itemType, e)).ToList();
                if (type.IsArray)
                {
                    Array array = Array.CreateInstance(itemType, items.Count);
                    for (int i = 0; i < items.Count; ++i)
                    {
                        array.SetValue(items[i], i);
                    }
                    return array;
                }
                // The declared list type needs a parameterless constructor and the non-generic
                // IList, as List<T> has.
                IList list = (IList)Activator.CreateInstance(type);
                foreach (Object item in items)
                {
                    list.Add(item);
                }
                return list;
            }

            // Needs a parameterless constructor. Members the XML doesn't mention keep whatever the
            // constructor and initializers gave them.
            Object result = Activator.CreateInstance(type);
            if (IsAttributeStructure(type))
            {
                foreach (PropertyInfo member in GetMembers(type))
                {
                    // Attribute names are the member names in lower case, so a member X reads from
                    // the attribute x.
                    XAttribute attribute = element.Attribute(member.Name.ToLowerInvariant());
                    if (attribute != null)
                    {
                        member.SetValue(result, ParseText(member.PropertyType, attribute.Value));
                    }
                }
                return result;
            }

            foreach (PropertyInfo member in GetMembers(type))
            {
                // Element names must match member names exactly, case included.
                XElement child = element.Element(member.Name);
                if (child != null)
                {
                    member.SetValue(result, ReadValue(member.PropertyType, child));
                }
            }
            return result;
        }

        private static XElement WriteValue(String name, Object value)
        {
            XElement element = new XElement(name);
            if (value == null)
            {
                // A null value gives an empty element, which is also how null list items are
                // written as empty Item elements.
                return element;
            }

            Type type = value.GetType();
            if (IsText(type))
            {
                element.Value = FormatText(value);
            }
            else if (IsScalar(type))
            {
                element.SetAttributeValue("value", FormatText(value));
            }
            else if (GetListItemType(type) != null)
            {
                foreach (Object item in (IEnumerable)value)
                {
                    element.Add(WriteValue(ITEM_ELEMENT, item));
                }
            }
            else if (IsAttributeStructure(type))
            {
                foreach (PropertyInfo member in GetMembers(type))
                {
                    // Every member is written, a null nullable one as an empty attribute.
                    element.SetAttributeValue(member.Name.ToLowerInvariant(), FormatText(member.GetValue(value)));
                }
            }
            else
            {
                foreach (PropertyInfo member in GetMembers(type))
                {
                    Object memberValue = member.GetValue(value);
                    // Null members are left out, so reading the file keeps their initial values.
                    if (memberValue != null)
                    {
                        element.Add(WriteValue(member.Name, memberValue));
                    }
                }
            }
            return element;
        }
        #endregion // Private Methods
    }
}
