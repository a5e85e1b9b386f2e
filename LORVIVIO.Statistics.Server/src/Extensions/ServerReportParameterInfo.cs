/*
 * Describes one report property that is marked with ReportParameterAttribute: its name, type,
 * optional description, whether it is required, and an optional static validation method. A static
 * table maps the supported property types to type names. CreateReportParameter sends those names
 * to clients, and ConvertValue uses them to decide how to parse an incoming string. Conversion and
 * validation are separate steps: ConvertValue gives a typed value, and ValidateValue passes that
 * value through the validation method when the attribute names one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Reflection;
using System.ComponentModel;
using System.Text.RegularExpressions;
using LORVIVIO.Statistics.Common.Dto.Reports;
using LORVIVIO.Statistics.Server.Report;

namespace LORVIVIO.Statistics.Server.Extensions
{

    /// <summary>
    /// Provides a way of retrieving information from a report parameter attribute.
    /// </summary>
    public class ServerReportParameterInfo
    {
        #region Static Members
        /// <summary>
        /// Filled once by the static constructor and only read afterwards. Keys are exact types, so
        /// each nullable type and its plain type share one name, and any type not listed is
        /// rejected.
        /// </summary>
        private static readonly IDictionary<Type, String> s_typeToStringMap =
            new Dictionary<Type, String>();
        #endregion // Static Members

        #region Properties
        /// <summary>
        /// The name of the property.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// The type of the property.
        /// </summary>
        public Type Type { get; private set; }

        /// <summary>
        /// The description of the property.
        /// </summary>
        public string Description { get; private set; }

        /// <summary>
        /// Boolean flag indicating whether this parameter is required for reports to run.
        /// </summary>
        public bool Required { get; private set; }

        /// <summary>
        /// The property info object this instance represents.
        /// </summary>
        public PropertyInfo PropertyInfo { get; private set; }

        /// <summary>
        /// The validation method this parameter uses to validate the value given.
        /// </summary>
        private MethodInfo ValidationMethod { get; set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor, using a specifed property info object to initialise everything.
        /// </summary>
        public ServerReportParameterInfo(PropertyInfo pInfo)
        {
            // Only attributes declared on the property itself are read, because inherit is false.
            // A property without ReportParameterAttribute throws below.
            ReportParameterAttribute[] attributes = pInfo.GetCustomAttributes(typeof(ReportParameterAttribute), false) as
                ReportParameterAttribute[];
            if (attributes.Any())
            {
                DescriptionAttribute[] dAttrs = pInfo.GetCustomAttributes(typeof(DescriptionAttribute), false) as
                    DescriptionAttribute[];
                String description = null;
                if (dAttrs.Any())
                {
                    // With no DescriptionAttribute, Description stays null. With several, the
                    // first one returned is used.
                    description = dAttrs.First().Description;
                }

                Name = pInfo.Name;
                Type = pInfo.PropertyType;
                Description = description;
                // When several ReportParameterAttributes are present, only the first one is used.
                Required = attributes[0].Required;
                PropertyInfo = pInfo;

                if (attributes[0].ValidationMethodName != null &&
                    attributes[0].ValidationDeclaringType != null)
                {
                    Type declaringType = attributes[0].ValidationDeclaringType;
                    // Only a public static method with this name is found. If none exists,
                    // GetMethod returns null and no validation runs. If the name is overloaded,
                    // GetMethod throws AmbiguousMatchException.
                    ValidationMethod = declaringType.GetMethod(
                            attributes[0].ValidationMethodName,
                            BindingFlags.Static | BindingFlags.Public
                        );
                }
            }
            else
            {
                throw new ArgumentException("Property doesn't have a report parameter attribute associated with it.");
            }
        }
        #endregion // Constructor(s)

        #region Static Constructor
        /// <summary>
        /// The names set here are the exact case labels in ConvertValue, so a name added here needs
        /// a matching case there.
        /// </summary>
        static ServerReportParameterInfo()
        {
            s_typeToStringMap.Add(typeof(bool), "bool");
            s_typeToStringMap.Add(typeof(bool?), "bool");
            s_typeToStringMap.Add(typeof(int), "int");
            s_typeToStringMap.Add(typeof(int?), "int");
            s_typeToStringMap.Add(typeof(uint), "uint");
            s_typeToStringMap.Add(typeof(uint?), "uint");
            s_typeToStringMap.Add(typeof(long), "long");
            s_typeToStringMap.Add(typeof(long?), "long");
            s_typeToStringMap.Add(typeof(ulong), "ulong");
            s_typeToStringMap.Add(typeof(ulong?), "ulong");
            s_typeToStringMap.Add(typeof(float), "float");
            s_typeToStringMap.Add(typeof(float?), "float");
            s_typeToStringMap.Add(typeof(double), "double");
            s_typeToStringMap.Add(typeof(double?), "double");
            s_typeToStringMap.Add(typeof(String), "string");
            s_typeToStringMap.Add(typeof(DateTime), "datetime");
            s_typeToStringMap.Add(typeof(DateTime?), "datetime");
            s_typeToStringMap.Add(typeof(Tuple<string, string>), "tuple<string,string>");
            s_typeToStringMap.Add(typeof(List<Tuple<string, string>>), "list<tuple<string,string>>");
            s_typeToStringMap.Add(typeof(List<string>), "list<string>");
        }

        #endregion // Static Constructor

        #region Methods
        /// <summary>
        /// Converts the current parameter definition into a report definition.
        /// </summary>
        public ReportParameter CreateReportParameter()
        {
            // Throws ArgumentException when the property type is not in the table.
            return new ReportParameter(Name, ConvertTypeToString(Type), Description, Required);
        }

        /// <summary>
        /// Converts a string value into a type based on the parameter type passed in at construction
        /// time.
        /// </summary>
        public object ConvertValue(string value)
        {
            // Every supported type, nullable or not, goes through the same case, so a value type
            // comes back as a nullable. A null string gives a null result.
            string converted = ConvertTypeToString(Type);
            switch (converted)
            {
                case "bool":
                    // bool.Parse accepts "true" or "false" in any case and throws FormatException
                    // for anything else.
                    return (bool?)(value == null ? (bool?)null : bool.Parse(value));
                case "int":
                    // The number cases use the current culture's parse rules and throw on
                    // malformed or out-of-range text. For example, "-1" throws OverflowException
                    // for uint.
                    return (int?)(value == null ? (int?)null : int.Parse(value));
                case "uint":
                    return (uint?)(value == null ? (uint?)null : uint.Parse(value));
                case "long":
                    return (long?)(value == null ? (long?)null : long.Parse(value));
                case "ulong":
                    return (ulong?)(value == null ? (ulong?)null : ulong.Parse(value));
                case "float":
                    return (float?)(value == null ? (float?)null : float.Parse(value));
                case "double":
                    return (double?)(value == null ? (double?)null : double.Parse(value));
                case "string":
                    // Strings pass through unchanged, including null.
                    return value;
                case "tuple<string,string>":
                    // Returns null when the text does not have the form <a|b>.
                    return ConvertStringToTuple(value);
                case "list<tuple<string,string>>":
                    // A null value gives an empty list, not null.
                    if (value == null)
                    {
                        return new List<Tuple<String, String>>(); ;
                    }
                    else
                    {
                        // The value is split on commas before each tuple is parsed, so
                        // "<a|b>,<c|d>" gives two tuples. A comma inside a tuple splits it, and a
                        // piece that does not match becomes a null element.
                        String[] split = value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        return split.Select(item => ConvertStringToTuple(item)).ToList();
                    }
                case "list<string>":
                    if (value == null)
                    {
                        return new List<String>(); ;
                    }
                    else
                    {
                        // Empty entries are dropped, so "a,,b" gives ["a","b"]. No trimming is
                        // done, so "a, b" keeps the leading space of " b".
                        return value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                    }
                case "datetime":
                    // Parsed with invariant culture. Text that carries an offset or zone is
                    // converted to UTC.
                    return (DateTime?)(value == null ? (DateTime?)null : DateTime.Parse(value, CultureInfo.InvariantCulture,
                        DateTimeStyles.AdjustToUniversal));
                default:
                    // Every name in the table has its own case, so ConvertTypeToString has already
                    // thrown for any unsupported type before this point.
                    throw new ArgumentException();
            }
        }

        /// <summary>
        /// Validates the specified value with the validation method in the attribute if one were
        /// specified.
        /// </summary>
        public object ValidateValue(object value)
        {
            // With no validation method, the value is returned as it is.
            if (ValidationMethod != null)
            {
                // The method is called with the converted value as its only argument, and its
                // return value replaces that value. An exception thrown inside it reaches the
                // caller wrapped in TargetInvocationException.
                value = ValidationMethod.Invoke(null, new object[] { value });
            }

            return value;
        }

        private String ConvertTypeToString(Type type)
        {
            if (s_typeToStringMap.ContainsKey(type))
                return s_typeToStringMap[type];

            // The full type name is included so that an unsupported property type can be
            // identified from the message.
            throw new ArgumentException(String.Format("Unknown type supplied: {0}", type.FullName));
        }

        private Tuple<String, String> ConvertStringToTuple(String value)
        {
            Tuple<string, string> tuple = null;

            // The whole text must be angle brackets around a | separator. The greedy first group
            // takes everything up to the last |, so "<a|b|c>" gives ("a|b", "c").
            Regex regex = new Regex("^<(?'item1'.*)\\|(?'item2'.*)>$");
            Match match = regex.Match(value);
            if (match.Success)
            {
                Group matchedItem1 = match.Groups["item1"];
                Group matchedItem2 = match.Groups["item2"];

                // Both groups always take part in a successful match, so any text that matches
                // becomes a tuple, even one with empty parts like "<|>".
                if (matchedItem1.Success && matchedItem2.Success)
                {
                    tuple = new Tuple<string, string>(matchedItem1.Value, matchedItem2.Value);
                }
            }

            return tuple;
        }
        #endregion // Methods
    } // ServerReportParameterInfo
}
