using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using System.IO;
using LORVIVIO.Base.Logging;
using System.Diagnostics;
using System.Collections;
using LORVIVIO.Base.Logging.Universal;
using System.Runtime.Serialization;

namespace LORVIVIO.Base.Xml
{
    /// <summary>
    /// Parameter Dictionary.
    /// </summary>
    [KnownType(typeof(IDictionary<String, Object>))]
    [DataContract]
    public class ParameterDictionary : IEnumerable<KeyValuePair<String, Object>>
    {
        #region Static Member Data
        /// <summary>
        /// Set of compatible types.
        /// </summary>
        public static readonly Type[] CompatibleTypes = { typeof(int), typeof(bool), typeof(float), typeof(string) };

        /// <summary>
        /// List of strongly-typed sub-class type names
        /// </summary>
        private static readonly String[] PARAMETER_SUB_CLASSES = { "StringParameter", "IntegerParameter", "LongParameter", "BooleanParameter", "FloatParameter", "DoubleParameter" };
        #endregion // Static Member Data

        #region IEnumerable<KeyValuePair<String, Object>> Interface Methods
        /// <summary>
        /// Enumerates in the SortedDictionary key order, which is also the order ToXElement writes
        /// parameters.
        /// </summary>
        public IEnumerator<KeyValuePair<String, Object>> GetEnumerator()
        {
            return (_parameters.GetEnumerator());
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return (GetEnumerator());
        }
        #endregion // IEnumerable<KeyValuePair<String, Object>> Interface Methods

        #region Variables
        /// <summary>
        /// Parameters collection.
        /// </summary>
        [DataMember]
        private IDictionary<String, Object> _parameters;

        /// <summary>
        /// Friendly name.
        /// </summary>
        private String _name;

        /// <summary>
        /// Description.
        /// </summary>
        private String _description;
        #endregion // Variables

        #region Properties
        /// <summary>
        /// Friendly name.
        /// </summary>
        [DataMember]
        public String Name
        {
            get { return (_name); }
            set { _name = value; }
        }

        /// <summary>
        /// Description.
        /// </summary>
        [DataMember]
        public String Description
        {
            get { return (_description); }
            set { _description = value; }
        }

        /// <summary>
        /// Number of parameters in this dictionary.
        /// </summary>
        public int Count
        {
            get { return (_parameters.Count); }
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor.
        /// </summary>
        public ParameterDictionary()
        {
            // SortedDictionary with the default string comparer: keys are case-sensitive and
            // enumerate in sorted order, so saved output lists parameters by key rather than by
            // load order.
            _parameters = new SortedDictionary<String, Object>();
        }

        /// <summary>
        /// Constructor; from an XML element (normally a child of the root).
        /// </summary>
        /// <param name="xmlElement"></param>
        public ParameterDictionary(XElement xmlElement)
            : this()
        {
            // Starts from an empty dictionary, so only parameters in the element are present.
            LoadInline(xmlElement);
        }
        #endregion // Constructor(s)

        #region Static Member Function(s)
        /// <summary>
        /// Machine-specific filename.
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="machineName"></param>
        /// <returns></returns>
        public static String FilenameToMachineName(String filename, String machineName)
        {
            String parentDirectory = Path.GetDirectoryName(filename);
            String basename = Path.GetFileNameWithoutExtension(filename);
            // Drops the extension: gen.xml on machine BUILD01 becomes gen.BUILD01.meta in the same
            // directory.
            return (Path.Combine(parentDirectory, String.Format("{0}.{1}.meta", basename, machineName)));
        }

        /// <summary>
        /// Local user-specific filename.
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static String FilenameToLocalName(String filename)
        {
            String parentDirectory = Path.GetDirectoryName(filename);
            String basename = Path.GetFileNameWithoutExtension(filename);
            // Drops the extension: gen.xml becomes gen.local.meta in the same directory.
            return (Path.Combine(parentDirectory, String.Format("{0}.local.meta", basename)));
        }

        /// <summary>
        /// Load an XML stream.
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public static ParameterDictionary Load(Stream stream)
        {
            XDocument xmlDoc = XDocument.Load(stream);
            ParameterDictionary dict = new ParameterDictionary();
            dict.LoadInline(xmlDoc.Root);

            return (dict);
        }

        /// <summary>
        /// Load an XML filename; including machine-specific and local-user filenames.
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static ParameterDictionary Load(String filename)
        {
            String machineFilename = FilenameToMachineName(filename, System.Environment.MachineName);
            String localFilename = FilenameToLocalName(filename);
            ParameterDictionary dict = null;

            // The base file must exist, since FileMode.Open throws if it does not. Either override
            // file may be absent.
            using (FileStream filestream = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                dict = Load(filestream);
            }

            // Also Override custom settings
            dict.Override(machineFilename);
            // Applied after the machine file, so a key set in both takes the local value.
            dict.Override(localFilename);

            return (dict);
        }

        /// <summary>
        /// Override the current dictionary with the given filename.
        /// </summary>
        /// <param name="filename"></param>
        public void Override(String filename)
        {
            // A missing file is ignored. An existing one goes through LoadInline, which also
            // reassigns Name (to "undefined" if the file gives neither a Name element nor a key
            // attribute) and replaces Description when present.
            if (File.Exists(filename))
            {
                XDocument xmlDoc = XDocument.Load(filename);
                LoadInline(xmlDoc.Root);
            }
        }

        /// <summary>
        /// Override the current parameter dictionary with parameters
        /// defined in another dictionary.
        /// </summary>
        /// <param name="other"></param>
        public void Override(ParameterDictionary other)
        {
            if (other._parameters == null)
                return;

            // Keys are only added or replaced, never removed. Values are assigned by reference, so
            // a list value ends up shared between both dictionaries.
            foreach (KeyValuePair<String, Object> kvp in other._parameters)
            {
                _parameters[kvp.Key] = kvp.Value;
            }
        }

        /// <summary>
        /// Save this dictionary to an XML stream.
        /// </summary>
        public void Save(Stream stream, String elementName)
        {
            XDocument xmlDoc = new XDocument(
                new XDeclaration("1.0", "utf-8", "yes"),
                ToXElement(elementName));

            xmlDoc.Save(stream);
        }

        /// <summary>
        /// Save this dictionary to an XML file.
        /// </summary>
        public void Save(String filename)
        {
            using (FileStream filestream = new FileStream(filename, FileMode.Create, FileAccess.Write))
            {
                Save(filestream, "ParameterDictionary");
            }
        }
        #endregion // Static Member Function(s)

        #region Instance Member Function(s)
        /// <summary>
        /// Serialise this dictionary to a "ParameterDictionary" XML element.
        /// </summary>
        /// <returns></returns>
        public XElement ToXElement()
        {
            return (ToXElement("ParameterDictionary"));
        }

        /// <summary>
        /// Serialise this dictionary to an XML element with the given name.
        /// </summary>
        /// <returns></returns>
        public XElement ToXElement(String name)
        {
            // Every value is written as a PODParameter through ObjectTypeToString, which throws
            // ArgumentException for any value type outside CompatibleTypes, including long, double
            // and list values from the XML loaders.
            XElement xElem = new XElement(name,
                new XAttribute("type", "ParameterDictionary"),
                new XElement("FriendlyName", Name),
                new XElement("Description", Description),
                new XElement("Parameters",
                    from kvp in _parameters
                    select PODParameterToXElement("Item", kvp)
                )
            );

            return (xElem);
        }

        /// <summary>
        /// Clears the parameter dictionary.
        /// </summary>
        public void Clear()
        {
            _parameters.Clear();
        }

        /// <summary>
        /// Determine whether the parameter dictionary has a custom setting for
        /// the given parameter name.
        /// </summary>
        /// <param name="name"></param>
        /// <returns>True if a non-default parameter is set for the given parameter; otherwise false.</returns>
        public bool HasParameter(String name)
        {
            return (_parameters.ContainsKey(name));
        }

        /// <summary>
        /// Determine if a given type is a Compatible type for Parameter values.
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        private bool IsCompatibleType(Type type)
        {
            // Exact type match, so a boxed long or double is not compatible.
            return (CompatibleTypes.Contains(type));
        }

        /// <summary>
        /// Set the given custom parameter to the specified value.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public void SetParameter<T>(String name, T value)
        {
            // Checks the declared T, not the runtime value: SetParameter<object>(name, 5) throws,
            // while SetParameter(name, (object)5) binds to the non-generic overload and is
            // accepted. In debug builds the assert fires before the throw.
            Debug.Assert(IsCompatibleType(typeof(T)), "Unsupported parameter type.");
            if (!IsCompatibleType(typeof(T)))
                throw (new ArgumentException("Unsupported parameter type."));

            if (_parameters.ContainsKey(name))
            {
                _parameters[name] = value;
            }
            else
            {
                _parameters.Add(name, value);
            }
        }

        /// <summary>
        /// Set the given custom parameter to the specified value.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public void SetParameter(String name, Object value)
        {
            // Null is rejected, and the runtime type must be exactly int, bool, float or string.
            if (null == value || !IsCompatibleType(value.GetType()))
                throw (new ArgumentException("Unsupported parameter type."));

            _parameters[name] = value;
        }

        /// <summary>
        /// Get the given custom parameter value (or the default value if unset).
        /// </summary>
        /// <param name="name"></param>
        /// <returns>Parameter value if set; otherwise defaultValue.</returns>
        public T GetParameter<T>(String name, T defaultValue)
        {
            Object value;
            // A null name throws ArgumentNullException from the SortedDictionary. A missing name
            // returns defaultValue.
            if (_parameters.TryGetValue(name, out value))
            {
                // Unboxing needs the stored type: a stored int 5 returns 5 for GetParameter<int>
                // but throws InvalidCastException for GetParameter<long>.
                return ((T)value);
            }

            return (defaultValue);
        }

        /// <summary>
        /// Get the given custom parameter value (or the default value if unset).
        /// </summary>
        /// <param name="name"></param>
        /// <returns>Parameter value if set; otherwise defaultValue.</returns>
        public Object GetParameter(String name, Object defaultValue)
        {
            return (GetParameter<Object>(name, defaultValue));
        }

        /// <summary>
        /// Merge with this parameter collection; overwritting any existing values.
        /// </summary>
        /// <param name="log"></param>
        /// <param name="source"></param>
        public void MergeWith(IUniversalLog log, ParameterDictionary source)
        {
            foreach (KeyValuePair<String, Object> kvp in source._parameters)
            {
                // Each key already present is logged as a warning in the form "key - old => new"
                // before being overwritten. The log is used only when keys overlap.
                if (this._parameters.ContainsKey(kvp.Key))
                {
                    log.Warning("{0} - {1} => {2}", kvp.Key, this._parameters[kvp.Key], source._parameters[kvp.Key]);

                    // Update with new value.
                    this._parameters[kvp.Key] = source._parameters[kvp.Key];
                }
                else
                    this._parameters.Add(kvp.Key, source._parameters[kvp.Key]);
            }
        }
        #endregion // Instance Member Function(s)

        #region Private Methods
        /// <summary>
        /// Parse "standard" ParameterDictionary object.
        /// </summary>
        /// <param name="xmlElem"></param>
        private void LoadInline(XElement xmlElem)
        {
            // Name comes from a Name element, else a FriendlyName element, else the key attribute,
            // else "undefined". It is always reassigned, so an override file with none of these
            // renames the dictionary.
            XElement xmlNameElem = xmlElem.Element("Name") ?? xmlElem.Element("FriendlyName");
            if (null != xmlNameElem && null != xmlNameElem.Value)
                Name = xmlNameElem.Value;
            else if (null != xmlElem.Attribute("key"))
                Name = xmlElem.Attribute("key").Value;
            else
                Name = "undefined";

            // Description keeps its previous value when the element is absent.
            XElement xmlDescElem = xmlElem.Element("Description");
            if (null != xmlDescElem && null != xmlDescElem.Value)
                Description = xmlDescElem.Value;

            // Parameters.
            IEnumerable<XElement> xmlParamElems = xmlElem.XPathSelectElements("Parameters/Item");
            // Only direct Item children of Parameters are read.
            foreach (XElement xmlParamElem in xmlParamElems)
            {
                XAttribute xmlTypeAttr = xmlParamElem.Attribute("type");
                if (null == xmlTypeAttr || null == xmlTypeAttr.Value)
                    throw (new NotSupportedException("Parameter does not define key attribute."));

                String type = xmlTypeAttr.Value;
                KeyValuePair<String, Object> kvp;
                // PODParameter and ArrayParameter match ignoring case. The typed names in
                // PARAMETER_SUB_CLASSES must match case exactly, and any other type is skipped.
                if (type.Equals("PODParameter", StringComparison.OrdinalIgnoreCase))
                {
                    kvp = XElementToPODParameter(xmlParamElem);
                }
                else if (type.Equals("ArrayParameter", StringComparison.OrdinalIgnoreCase))
                {
                    kvp = StronglyTypedXElementToArrayParameter(xmlParamElem);
                }
                else if (PARAMETER_SUB_CLASSES.Contains(type))
                {
                    kvp = StronglyTypedXElementToParameter(xmlParamElem);
                }
                else
                {
                    // Unknown parameter type; ignoring.
                    continue;
                }

                // A later Item with the same key replaces the earlier value, which is how override
                // files win per key.
                if (_parameters.ContainsKey(kvp.Key))
                    _parameters[kvp.Key] = kvp.Value;
                else
                    _parameters.Add(kvp);
            }
        }

        /// <summary>
        /// Supports parsing for all POD parameter types.
        /// </summary>
        /// <param name="xmlParamElem"></param>
        /// <returns></returns>
        private KeyValuePair<String, Object> XElementToPODParameter(XElement xmlParamElem)
        {
            XAttribute xmlKeyAttr = xmlParamElem.Attribute("key");
            if (null == xmlKeyAttr || null == xmlKeyAttr.Value)
                throw (new NotSupportedException("Parameter does not define key attribute."));
            String key = xmlKeyAttr.Value;

            XElement xmlTypeElem = xmlParamElem.Element("Type");
            if (null == xmlTypeElem || null == xmlTypeElem.Value)
                throw (new NotSupportedException("Parameter does not define Type element."));
            String type = xmlTypeElem.Value;

            XElement xmlValueElem = xmlParamElem.Element("Value");
            if (null == xmlValueElem || null == xmlValueElem.Value)
                throw (new NotSupportedException("Parameter does not define Value element."));
            String value = xmlValueElem.Value;

            int intValue;
            long longValue;
            float floatValue;
            double doubleValue;
            bool boolValue;
            // Type names are case-sensitive and the text must parse in the current culture:
            // Integer with 42 gives int 42, and Integer with 4.2 throws NotSupportedException.
            // String values are kept untrimmed.
            if (type.Equals("Integer") && Int32.TryParse(value, out intValue))
                return (new KeyValuePair<String, Object>(key, intValue));
            else if (type.Equals("Long") && Int64.TryParse(value, out longValue))
                return (new KeyValuePair<String, Object>(key, longValue));
            else if (type.Equals("Float") && Single.TryParse(value, out floatValue))
                return (new KeyValuePair<String, Object>(key, floatValue));
            else if (type.Equals("Double") && Double.TryParse(value, out doubleValue))
                return (new KeyValuePair<String, Object>(key, doubleValue));
            else if (type.Equals("Boolean") && Boolean.TryParse(value, out boolValue))
                return (new KeyValuePair<String, Object>(key, boolValue));
            else if (type.Equals("String"))
                return (new KeyValuePair<String, Object>(key, value));

            throw (new NotSupportedException(String.Format("Parameter '{0}' has invalid Type element.", key)));
        }

        /// <summary>
        /// Serialise a single parameter to a POD parameter XML element.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="kvp"></param>
        /// <returns></returns>
        private XElement PODParameterToXElement(String name, KeyValuePair<String, Object> kvp)
        {
            Object value = kvp.Value;
            // The value is written with ToString in the current culture, and loading parses in the
            // current culture too. A bool becomes True or False, which Boolean.TryParse accepts.
            XElement xElem = new XElement(name,
                new XAttribute("key", kvp.Key),
                new XAttribute("type", "PODParameter"),
                new XElement("Type", ObjectTypeToString(value.GetType())),
                new XElement("Value", kvp.Value.ToString())
            );

            return (xElem);
        }

        /// <summary>
        /// Convert a compatible parameter type to its XML type name.
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        private String ObjectTypeToString(Type type)
        {
            Debug.Assert(IsCompatibleType(type), "Unsupported parameter type.");
            if (!IsCompatibleType(type))
                throw (new ArgumentException("Unsupported parameter type."));

            String typeName = "Unknown";
            if (type == typeof(int))
                typeName = "Integer";
            else if (type == typeof(float))
                typeName = "Float";
            else if (type == typeof(bool))
                typeName = "Boolean";
            else if (type == typeof(string))
                typeName = "String";

            return (typeName);
        }

        /// <summary>
        /// Supports parsing for strongly-typed array parameters.
        /// </summary>
        /// <param name="xmlParamElem"></param>
        /// <returns></returns>
        private KeyValuePair<String, Object> StronglyTypedXElementToArrayParameter(XElement xmlParamElem)
        {
            ICollection<Object> objects = new List<Object>();

            XAttribute xmlKeyAttr = xmlParamElem.Attribute("key");
            if (null == xmlKeyAttr || null == xmlKeyAttr.Value)
                throw (new NotSupportedException("Parameter does not define key attribute."));
            String key = xmlKeyAttr.Value;

            XAttribute xmlTypeAttr = xmlParamElem.Attribute("type");
            if (null == xmlTypeAttr || null == xmlTypeAttr.Value)
                throw (new NotSupportedException("Parameter does not define type attribute."));
            String type = xmlTypeAttr.Value;

            XElement xmlArrayElem = xmlParamElem.Element("Array");
            // A missing Array element gives an empty list rather than an error.
            if (null == xmlArrayElem)
            {
                // Empty or unknown length array; don't log warning.
                return (new KeyValuePair<String, Object>(key, objects));
            }            

            IEnumerable<XElement> xmlValueElems = xmlArrayElem.XPathSelectElements("Item");
            // Unlike top-level parameters, an item with a missing or unknown type throws instead
            // of being skipped. Items may mix types, and the result is a List<Object> in document
            // order.
            foreach (XElement xmlValueElem in xmlValueElems)
            {
                XAttribute xmlItemTypeAttr = xmlValueElem.Attribute("type");
                if (null == xmlItemTypeAttr || null == xmlItemTypeAttr.Value)
                    throw (new NotSupportedException("Parameter does not define type attribute."));
                String itemType = xmlItemTypeAttr.Value;
                if (!PARAMETER_SUB_CLASSES.Contains(itemType))
                {
                    throw (new NotSupportedException(String.Format("Parameter does not define type attribute {0}", itemType)));
                }

                XElement xmlItemValueElem = xmlValueElem.Element("Value");
                if (null == xmlItemValueElem || null == xmlItemValueElem.Value)
                    throw (new NotSupportedException("Parameter does not define Value element."));
                
                String value = xmlItemValueElem.Value;
                if (null == value)
                {
                    XAttribute xmlValueAttribute = xmlItemValueElem.Attribute("value");
                    if (null == xmlValueAttribute || null == xmlValueAttribute.Value)
                        throw (new NotSupportedException("Parameter does not define Value.value attribute."));

                    value = xmlValueAttribute.Value;
                }

                Object parsedValue = ParseStronglyTypedValue(itemType, value);
                objects.Add(parsedValue);
            }

            return (new KeyValuePair<String, Object>(key, objects));
        }

        /// <summary>
        /// Parse a value string for the given strongly-typed parameter type name.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private Object ParseStronglyTypedValue(String type, String value)
        {            
            int intValue;
            long longValue;
            float floatValue;
            double doubleValue;
            bool boolValue;
            // The type must match and the text must parse, otherwise NotSupportedException is
            // thrown. StringParameter is trimmed, so "  abc " gives "abc".
            if (type.Equals("IntegerParameter") && Int32.TryParse(value, out intValue))
                return (intValue);
            else if (type.Equals("LongParameter") && Int64.TryParse(value, out longValue))
                return (longValue);
            else if (type.Equals("FloatParameter") && Single.TryParse(value, out floatValue))
                return (floatValue);
            else if (type.Equals("DoubleParameter") && Double.TryParse(value, out doubleValue))
                return (doubleValue);
            else if (type.Equals("BooleanParameter") && Boolean.TryParse(value, out boolValue))
                return (boolValue);
            else if (type.Equals("StringParameter"))                
                return (value.Trim());

            throw (new NotSupportedException(String.Format("Parameter has invalid Type element.")));
        }

        /// <summary>
        /// Supports parsing for strongly-typed single-value parameters.
        /// </summary>
        /// <param name="xmlParamElem"></param>
        /// <returns></returns>
        private KeyValuePair<String, Object> StronglyTypedXElementToParameter(XElement xmlParamElem)
        {
            XAttribute xmlKeyAttr = xmlParamElem.Attribute("key");
            if (null == xmlKeyAttr || null == xmlKeyAttr.Value)
                throw (new NotSupportedException("Parameter does not define key attribute."));
            String key = xmlKeyAttr.Value;

            XAttribute xmlTypeAttr = xmlParamElem.Attribute("type");
            if (null == xmlTypeAttr || null == xmlTypeAttr.Value)
                throw (new NotSupportedException("Parameter does not define type attribute."));
            String type = xmlTypeAttr.Value;

            XElement xmlValueElem = xmlParamElem.Element("Value");
            Object parameterValue;
            if (null == xmlValueElem)
            {
                // A BooleanParameter with no Value element reads as false. Every other type
                // requires a Value element.
                if (type.Equals("BooleanParameter"))
                {
                    // This is acceptible (BooleanParameter, for some reason).
                    parameterValue = false;
                }
                else
                {
                    throw (new NotSupportedException("Parameter does not define Value element."));
                }
            }
            else
            {
                XAttribute xmlValueAttribute = xmlValueElem.Attribute("value");
                String value;
                // The value attribute takes precedence over the element text: <Value
                // value="3">7</Value> gives 3 for an IntegerParameter.
                if (null != xmlValueAttribute && null != xmlValueAttribute.Value)
                {
                    value = xmlValueAttribute.Value;
                }
                else
                {
                    value = xmlValueElem.Value;
                }
                parameterValue = ParseStronglyTypedValue(type, value);
            }
            return (new KeyValuePair<String, Object>(key, parameterValue));
        }
        #endregion // Private Methods
    }
}
