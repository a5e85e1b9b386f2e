/*
 * Reads attributes attached to individual enum fields through reflection and exposes them as
 * extension methods on Enum values. Every lookup goes through GetAttributeOfType, which finds the
 * field by the value's name. Most attribute kinds come as a pair: the Get form calls Debug.Fail
 * and then throws AttributeNotFoundException when the attribute is absent, while the Try form
 * returns false with a null out value. Reverse lookups scan Enum.GetValues for a matching display
 * or runtime name. EnumerateAllFlags builds every value reachable by OR-ing the defined members of
 * a [Flags] enum.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Windows.Media.Imaging;
using System.Reflection;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using LORVIVIO.Base.Attributes;


namespace LORVIVIO.Base.Extensions
{
    /// <summary>
    /// Enum extension methods.
    /// </summary>
    public static class EnumExtensions
    {
        /// <summary>
        /// Gets an attribute on an enum field value
        /// </summary>
        /// <typeparam name="T">The type of the attribute you want to retrieve</typeparam>
        /// <param name="value">The enum value to read the attribute from</param>
        /// <returns>The attribute of type T that exists on the enum value</returns>
        /// <example>string desc = myEnumVariable.GetAttributeOfType<DescriptionAttribute>().Description;</example>
        public static T GetAttributeOfType<T>(this Enum value) where T : Attribute
        {
            // The field is found by the value's name. A value with no single named field, such as
            // an undefined number like 5 or a flags combination like "A, B", gives an empty member
            // array, and memInfo[0] then throws IndexOutOfRangeException.
            Type type = value.GetType();
            MemberInfo[] memInfo = type.GetMember(value.ToString());
            // Inherited attributes are not requested. When several attributes of type T sit on the
            // field, only the first one reflection returns is used. When there are none, the
            // result is default(T), which is null for attribute classes.
            T[] attributes = (T[])memInfo[0].GetCustomAttributes(typeof(T), false);
            return (attributes.Length > 0) ? attributes[0] : default(T);
        }

        /// <summary>
        /// Uses the same field lookup as GetAttributeOfType but returns every matching attribute,
        /// or an empty array when there are none.
        /// </summary>
        public static T[] GetAttributesOfType<T>(this Enum value) where T : Attribute
        {
            Type type = value.GetType();
            MemberInfo[] memInfo = type.GetMember(value.ToString());
            return (T[])memInfo[0].GetCustomAttributes(typeof(T), false);
        }

        public static Regex GetRegexValue(this Enum value)
        {
            RegexAttribute attrib = GetAttributeOfType<RegexAttribute>(value);
            if (attrib == null)
            {
                String assertText = String.Format("{0}.{1} is missing the RegexAttribute.", value.GetType().Name, value.ToString());
                // Debug.Fail reports only in builds with DEBUG defined, while the exception below
                // is thrown in every build. Callers that can tolerate a missing attribute should
                // use TryGetRegexValue.
                Debug.Fail(assertText);
                throw new AttributeNotFoundException(assertText);
            }
            return attrib.Regex;
        }

        /// <summary>
        /// Non-throwing counterpart of GetRegexValue: a missing attribute gives false and a null
        /// regex instead of an assertion and an exception.
        /// </summary>
        public static bool TryGetRegexValue(this Enum value, out Regex regex)
        {
            RegexAttribute attrib = GetAttributeOfType<RegexAttribute>(value);
            if (attrib == null)
            {
                regex = null;
                return false;
            }
            regex = attrib.Regex;
            return true;
        }

        public static String GetFileExtension(this Enum value)
        {
            FileExtensionAttribute attrib = GetAttributeOfType<FileExtensionAttribute>(value);
            if (attrib == null)
            {
                String assertText = String.Format("{0}.{1} is missing the FileExtensionAttribute.", value.GetType().Name, value.ToString());
                Debug.Fail(assertText);
                throw new AttributeNotFoundException(assertText);
            }
            return attrib.Extension;
        }

        public static bool TryGetFileExtension(this Enum value, out string extension)
        {
            FileExtensionAttribute attrib = GetAttributeOfType<FileExtensionAttribute>(value);
            if (attrib == null)
            {
                extension = null;
                return false;
            }
            extension = attrib.Extension;
            return true;
        }

        [Obsolete("FriendlyNameAttribute is obsolete. This shouldn't be used either.")]
        public static String GetFriendlyNameValue(this Enum value)
        {
            FriendlyNameAttribute attrib = GetAttributeOfType<FriendlyNameAttribute>(value);
            // Unlike the other getters, a missing attribute here only asserts, and the method
            // returns null instead of throwing.
            Debug.Assert(attrib != null, "Enum is missing the FriendlyNameAttribute.");
            return (attrib == null ? null : attrib.FriendlyName);
        }

        /// <summary>
        /// Gets the DisplayNameAttribute value of the field that the enum value refers to
        /// </summary>
        public static String GetDisplayName(this Enum value)
        {
            DisplayNameAttribute attrib = GetAttributeOfType<DisplayNameAttribute>(value);
            if (attrib == null)
            {
                String assertText = String.Format("{0}.{1} is missing the DisplayNameAttribute.", value.GetType().Name, value.ToString());
                Debug.Fail(assertText);
                throw new AttributeNotFoundException(assertText);
            }
            return attrib.DisplayName;
        }

        public static bool TryGetDisplayName(this Enum value, out String displayName)
        {
            DisplayNameAttribute attrib = GetAttributeOfType<DisplayNameAttribute>(value);
            if (attrib == null)
            {
                displayName = null;
                return false;
            }
            displayName = attrib.DisplayName;
            return true;
        }

        /// <summary>
        /// T is not constrained to enums, so a non-enum T returns null, and so does a display name
        /// that no field carries. Values are checked in Enum.GetValues order, and the first field
        /// whose display name matches by ordinal, case-sensitive equality wins. The result is the
        /// boxed enum value, which callers cast back to T.
        /// </summary>
        public static Enum GetValByDisplayName<T>(String displayName)
        {
            Type type = typeof(T);
            if (type.IsEnum)
            {
                Array values = Enum.GetValues(type);

                foreach (Enum value in values)
                {
                    DisplayNameAttribute attrib = GetAttributeOfType<DisplayNameAttribute>(value);
                    // A field without the attribute only asserts here and is skipped, so the
                    // search goes on over the remaining values.
                    Debug.Assert(attrib != null, "Enum is missing the DisplayNameAttribute.");
                    if (attrib != null && attrib.DisplayName.Equals(displayName))
                        return (value);
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the DisplayIconAttribute value of the field that the enum value refers to
        /// </summary>
        public static BitmapSource GetDisplayIcon(this Enum value)
        {
            DisplayIconAttribute attrib = GetAttributeOfType<DisplayIconAttribute>(value);
            if (attrib == null)
            {
                String assertText = String.Format("{0}.{1} is missing the DisplayIconAttribute.", value.GetType().Name, value.ToString());
                Debug.Fail(assertText);
                throw new AttributeNotFoundException(assertText);
            }
            return attrib.Icon;
        }

        public static bool TryGetDisplayIcon(this Enum value, out BitmapSource iconSource)
        {
            DisplayIconAttribute attrib = GetAttributeOfType<DisplayIconAttribute>(value);
            if (attrib == null)
            {
                iconSource = null;
                return false;
            }
            iconSource = attrib.Icon;
            return true;
        }

        /// <summary>
        /// Gets the DescriptionAttribute value of the field that the enum value refers to
        /// </summary>
        public static String GetDescriptionValue(this Enum value)
        {
            DescriptionAttribute attrib = GetAttributeOfType<DescriptionAttribute>(value);
            if (attrib == null)
            {
                String assertText = String.Format("{0}.{1} is missing the DescriptionAttribute.", value.GetType().Name, value.ToString());
                Debug.Fail(assertText);
                throw new AttributeNotFoundException(assertText);
            }
            return attrib.Description;
        }

        public static bool TryGetDescription(this Enum value, out String description)
        {
            DescriptionAttribute attrib = GetAttributeOfType<DescriptionAttribute>(value);
            if (attrib == null)
            {
                description = null;
                return false;
            }
            description = attrib.Description;
            return true;
        }
        
        /// <summary>
        /// Gets the CategoryAttribute value of the field that the enum value refers to
        /// </summary>
        public static String GetCategory(this Enum value)
        {
            CategoryAttribute attrib = GetAttributeOfType<CategoryAttribute>(value);
            if (attrib == null)
            {
                String assertText = String.Format("{0}.{1} is missing the CategoryAttribute.", value.GetType().Name, value.ToString());
                Debug.Fail(assertText);
                throw new AttributeNotFoundException(assertText);
            }
            return attrib.Category;
        }

        public static bool TryGetCategory(this Enum value, out String category)
        {
            CategoryAttribute attrib = GetAttributeOfType<CategoryAttribute>(value);
            if (attrib == null)
            {
                category = null;
                return false;
            }
            category = attrib.Category;
            return true;
        }

        /// <summary>
        /// Gets whether the RequiredAttribute exists on the field that the enum value refers to
        /// </summary>
        /// <param name="value">The enum value to read the RequiredAttribute from.</param>
        /// <returns>True if the RequiredAttribute exists on the enum value, otherwise false.</returns>
        public static Boolean IsRequired(this Enum value)
        {
            // A missing attribute is a normal outcome here, so a false result comes with no
            // assertion or exception.
            RequiredAttribute attrib = GetAttributeOfType<RequiredAttribute>(value);
            return null != attrib;
        }

        /// <summary>
        /// Gets the DefaultValue value of the field that the enum value refers to
        /// </summary>
        /// <returns>The DefaultValue value of the DefaultValueAttribute on the enum value</returns>
        public static Object GetDefaultValue(this Enum value)
        {
            DefaultValueAttribute attrib = GetAttributeOfType<DefaultValueAttribute>(value);
            if (attrib == null)
            {
                String assertText = String.Format("{0}.{1} is missing the DefaultValueAttribute.", value.GetType().Name, value.ToString());
                Debug.Fail(assertText);
                throw new AttributeNotFoundException(assertText);
            }
            // The attribute's own value may be null, so a null return does not mean the attribute
            // is missing; only a missing attribute throws.
            return attrib.Value;
        }

        public static bool TryGetDefaultValue(this Enum value, out Object defaultValue)
        {
            DefaultValueAttribute attrib = GetAttributeOfType<DefaultValueAttribute>(value);
            if (attrib == null)
            {
                defaultValue = null;
                return false;
            }
            // A true result can still carry a null defaultValue when the attribute was declared
            // with null.
            defaultValue = attrib.Value;
            return true;
        }

        public static String GetRuntimeName(this Enum value)
        {
            RuntimeNameAttribute attrib = GetAttributeOfType<RuntimeNameAttribute>(value);
            if (attrib == null)
            {
                String assertText = String.Format("{0}.{1} is missing the RuntimeNameAttribute.", value.GetType().Name, value.ToString());
                Debug.Fail(assertText);
                throw new AttributeNotFoundException(assertText);
            }
            return attrib.Name;
        }

        public static T GetValueByRuntimeName<T>(String runtimeName, bool ignoreCase = false) 
            where T : struct, IConvertible, IComparable, IFormattable
        {
            Type type = typeof(T);
            // The struct, IConvertible, IComparable and IFormattable constraints also admit types
            // such as int, so the enum check has to happen at run time.
            if (!type.IsEnum)
            {
                String message = "Generic type parameter T must be an enum type.";
                Debug.Fail(message);
                throw new ArgumentOutOfRangeException(message);
            }
            
            T[] values = (T[])Enum.GetValues(type);
            foreach (T value in values)
            {
                // Each value is boxed to Enum for the lookup. A field without the attribute throws
                // at once, even when a later field would match, so every field must carry a
                // RuntimeNameAttribute.
                RuntimeNameAttribute attrib = GetAttributeOfType<RuntimeNameAttribute>(value as Enum);
                if (attrib == null)
                {
                    String assertText = String.Format("{0}.{1} is missing the RuntimeNameAttribute.", type.Name, value.ToString());
                    Debug.Fail(assertText);
                    throw new AttributeNotFoundException(assertText);
                }

                // Matching uses the invariant culture. With ignoreCase true, a runtimeName of
                // "FOO" matches a field whose runtime name is "foo".
                StringComparison stringComparison = ignoreCase ? StringComparison.InvariantCultureIgnoreCase : StringComparison.InvariantCulture;
                if (attrib.Name.Equals(runtimeName, stringComparison))
                {
                    return value;
                }
            }

            // Reached when no field's runtime name matches; the exception carries no message and
            // no parameter name.
            throw new ArgumentOutOfRangeException();
        }

        public static bool TryGetRuntimeName(this Enum value, out String name)
        {
            RuntimeNameAttribute attrib = GetAttributeOfType<RuntimeNameAttribute>(value);
            if (attrib == null)
            {
                name = null;
                return false;
            }
            name = attrib.Name;
            return true;
        }

        public static IEnumerable<T> EnumerateAllFlags<T>()
            where T : struct, IConvertible, IComparable, IFormattable
        {
            Type type = typeof(T);

            // Only the [Flags] marker on the enum type itself is checked; the values are not
            // checked to be distinct bits.
            FlagsAttribute[] attribs = type.GetCustomAttributes(typeof(FlagsAttribute), false) as FlagsAttribute[];
            if (attribs.Length == 0)
            {
                String message = "The enum you passed into the EnumerateAllFlags<T> function isn't a bit flag enum.";
                throw new ArgumentException(message);
            }
            
            // C# cannot apply | to an unconstrained T, so an expression tree builds (a, b) =>
            // (T)((U)a | (U)b), where U is the enum's underlying type, and compiles it. This
            // compilation runs on every call.
            ParameterExpression arg0 = Expression.Parameter(type);
            ParameterExpression arg1 = Expression.Parameter(type);

            Expression convertedArg0 = Expression.Convert(arg0, type.GetEnumUnderlyingType());
            Expression convertedArg1 = Expression.Convert(arg1, type.GetEnumUnderlyingType());
            Expression body = Expression.Convert(Expression.Or(convertedArg0, convertedArg1), type);

            Func<T, T, T> fn = Expression.Lambda<Func<T, T, T>>(body, new ParameterExpression[] { arg0, arg1 }).Compile();
            
            T[] rawValues = (T[])Enum.GetValues(type);
            // desiredValue holds every value seen so far and also serves as the result. The queue
            // holds values whose OR with each defined member has not yet been tried.
            HashSet<T> desiredValue = new HashSet<T>(rawValues);
            Queue<T> processQueue = new Queue<T>(rawValues);
            
            // The loop ends once no OR yields a new value. For None=0, A=1, B=2 and C=4, the
            // starting set {0,1,2,4} gains 3, 5 and 6, then 7 from 3|4, giving eight values. n
            // distinct single-bit members can produce up to 2^n results.
            while (processQueue.Count > 0)
            {
                T value = processQueue.Dequeue();
                foreach (T rawValue in rawValues)
                {
                    T result = fn(value, rawValue);
                    if (desiredValue.Add(result))
                    {
                        processQueue.Enqueue(result);
                    }
                }
            }

            // The set is built in full before returning rather than lazily. HashSet enumeration
            // order is unspecified, so callers must not rely on ascending order.
            return desiredValue;
        }
    }

} // LORVIVIO.Base.Extensions namespace
