using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using LORVIVIO.Base.Logging;

namespace LORVIVIO.Base.Xml
{
    /// <summary>
    /// Simple parameter dictionary serialisation class with static methods
    /// for load and save.
    /// </summary>
    public static class Parameters
    {
        #region Static Controller Methods
        /// <summary>
        /// Load parameters from a file
        /// </summary>
        /// <param name="filename">The file that should be loaded</param>
        /// <param name="parameters">The target parameter dictionary</param>
        /// <param name="keysToLower">Indicating whether the keys should be forced to lowercase or not</param>
        /// <param name="allowOverrides">Indicating if the passed in collection should update the file collection or vice versa</param>
        /// <returns></returns>
        public static bool Load(String filename, ref IDictionary<String, Object> parameters, bool keysToLower = false, bool allowOverrides = false)
        {
            // A missing file returns false without touching the dictionary or looking for the
            // local override file.
            if (!File.Exists(filename))
                return (false);

            XDocument parameterDoc = XDocument.Load(filename);
            bool objectSuccessfullyLoaded = Load(parameterDoc.Root, ref parameters, keysToLower, allowOverrides);

            // Attempt to load the overridden parameters from the local equivalent of the file.
            String localFile = String.Format("local{0}", Path.GetExtension(filename));
            // The local file sits beside the original with "local" inserted before the extension,
            // e.g. "tools.xml" becomes "tools.local.xml".
            String localFilename = Path.ChangeExtension(filename, localFile);
            if (File.Exists(localFilename))
            {
                Log.StaticLog.Warning("Loading overrides for {0} : {1}", filename, localFilename);
                XDocument overrideParameterDoc = XDocument.Load(localFilename);
                // Overrides are always loaded with allowOverrides true, so local values replace
                // file values; any failure in either pass makes the whole load report false.
                objectSuccessfullyLoaded &= Load(overrideParameterDoc.Root, ref parameters, keysToLower, true);
            }

            return (objectSuccessfullyLoaded);
        }

        /// <summary>
        /// Load parameters from an XElement
        /// </summary>
        /// <param name="root">The xml element that should be loaded</param>
        /// <param name="parameters">The target parameter dictionary</param>
        /// <param name="keysToLower">Indicating whether the keys should be forced to lowercase or not</param>
        /// <param name="allowOverrides">Indicating if the passed in collection should update the file collection or vice versa</param>
        /// <returns></returns>
        public static bool Load(XElement root, ref IDictionary<String, Object> parameters, bool keysToLower = false, bool allowOverrides = false)
        {
            // Only checked in debug builds; a null dictionary in release throws inside the try and
            // makes the load return false.
            Debug.Assert(parameters != null, "Parameters argument supplied is null");
            bool objectSuccessfullyLoaded = true;
            try
            {
                // Parameter objects are serialized with no parent, but are assumed to all sit inside the document root.
                var parameterParameters = root.Elements("Parameter");
                foreach (XElement xmlParameter in parameterParameters)
                {
                    KeyValuePair<String, Object> parameterParameter = ParseParameter(xmlParameter, keysToLower);

                    // Don't add any empty parameters...
                    if (String.IsNullOrEmpty(parameterParameter.Key))
                        continue;

                    // A duplicate key without allowOverrides keeps the existing value and marks
                    // the load as failed, but the remaining parameters are still read.
                    if (parameters.ContainsKey(parameterParameter.Key) && allowOverrides)
                    {
                        Log.StaticLog.Message("Parameter overridden : {0} : {1} => {2}", parameterParameter.Key, parameters[parameterParameter.Key], parameterParameter.Value);
                        parameters[parameterParameter.Key] = parameterParameter.Value;
                    }
                    else if (!parameters.ContainsKey(parameterParameter.Key))
                        parameters.Add(parameterParameter);
                    else
                        objectSuccessfullyLoaded = false;
                }

                // Also support Arrays.
                var arrayParameters = root.Elements("Array");
                foreach (var arrayParameter in arrayParameters)
                {
                    // A missing name or type attribute throws, which the catch below turns into a
                    // false result and stops processing the rest of the root.
                    Debug.Assert(null != arrayParameter.Attribute("type"), "Array doesn't have type specified.");
                    String itemName = keysToLower ? arrayParameter.Attribute("name").Value.ToLower() : arrayParameter.Attribute("name").Value;
                    String itemTypeName = arrayParameter.Attribute("type").Value;

                    var itemParameters = arrayParameter.Elements("Parameter");
                    IList<Object> itemObjects = new List<Object>();
                    foreach (XElement xmlParameter in itemParameters)
                    {
                        // Every item in an array is parsed with the array's single type attribute,
                        // not a per-item type.
                        itemObjects.Add(ParseParameterValue(xmlParameter, itemTypeName));
                    }

                    // Arrays follow the same override rule as scalar parameters, and the stored
                    // value is an IList<Object>.
                    if (parameters.ContainsKey(itemName) && allowOverrides)
                        parameters[itemName] = itemObjects;
                    else if (!parameters.ContainsKey(itemName))
                        parameters.Add(itemName, itemObjects);
                    else
                        objectSuccessfullyLoaded = false;
                }
            }
            catch (Exception ex)
            {
                // Any exception, including parse errors, stops the load; entries added before it
                // stay in the dictionary.
                Debug.Assert(false, String.Format("Exception occurred parsing parameter file {0}", ex.Message));
                objectSuccessfullyLoaded = false;
            }
            return (objectSuccessfullyLoaded);
        }

        /// <summary>
        /// Save parameters to a file
        /// </summary>
        /// <param name="filename">The file that should be saved</param>
        /// <param name="parameters">The target parameter dictionary</param>
        public static void Save(String filename, IDictionary<String, Object> parameters)
        {
            XDocument parameterDoc = new XDocument();
            // Scalar parameters are written as Parameter elements and IList values as Array elements.
            XElement parameterDocRootElement = ToXElement("Parameters", parameters);
            parameterDoc.Add(parameterDocRootElement);

            parameterDoc.Save(filename);
        }

        /// <summary>
        /// Return an XML element representing the parameter array
        /// </summary>
        /// <param name="name"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public static XElement ToXElement(String name, IDictionary<String, Object> parameters)
        {
            XElement elem = new XElement(name);
            foreach (KeyValuePair<String, Object> keyValue in parameters)
            {
                String key = keyValue.Key;
                Object value = keyValue.Value;
                XElement parameter = new XElement("Parameter");
                parameter.SetAttributeValue("name", key);

                IList<Object> items = value as IList<Object>;
                if (items != null)
                {
                    XElement array = new XElement("Array");
                    array.SetAttributeValue("name", key);
                    String itemType = "string";
                    foreach (Object item in items)
                    {
                        XElement itemParameter = ToXElement("Array", new Dictionary<String, Object> { { key, item } }).Element("Parameter");
                        itemType = itemParameter.Attribute("type").Value;
                        // As in the parameter files, an item holds only its value; the type is
                        // on the Array element.
                        itemParameter.SetAttributeValue("name", null);
                        itemParameter.SetAttributeValue("type", null);
                        array.Add(itemParameter);
                    }
                    array.SetAttributeValue("type", itemType);
                    elem.Add(array);
                    continue;
                }

                String type;
                // A null value throws here, and any type outside the listed ones throws
                // NotSupportedException, so Save can fail partway.
                switch (value.GetType().FullName)
                {
                    case "System.Boolean":
                        type = "bool";
                        break;
                    case "System.String":
                        type = "string";
                        break;
                    case "System.Int":
                    case "System.Int32":
                        type = "int";
                        break;
                    case "System.Int64":
                        type = "long";
                        break;
                    case "System.Single":
                        type = "float";
                        break;
                    default:
                        throw new NotSupportedException();
                }

                parameter.SetAttributeValue("type", type);
                // Values are written in the invariant culture, as floats are read in
                // ParseParameterValue.
                parameter.SetAttributeValue("value", Convert.ToString(value, CultureInfo.InvariantCulture));

                elem.Add(parameter);
            }
            return (elem);
        }
        #endregion // Static Controller Methods

        #region Private Methods
        /// <summary>
        /// Parse a key value from an xml element
        /// </summary>
        /// <param name="xmlParameter">XML Element</param>
        /// <returns>The parsed parameter value</returns>
        private static KeyValuePair<String, Object> ParseParameter(XElement xmlParameter, bool keysToLower = false)
        {
            Debug.Assert(null != xmlParameter.Attribute("value"), "No Parameter value specified.");
            Debug.Assert(null != xmlParameter.Attribute("type"), "No Parameter type specified.");

            // A parameter without a value yields an empty key, which Load skips without marking
            // failure.
            if (null == xmlParameter.Attribute("value"))
                return new KeyValuePair<String, Object>(string.Empty, null);

            String key = xmlParameter.Attribute("name").Value;
            String type = xmlParameter.Attribute("type").Value;

            if (keysToLower)
            {
                // Lowercasing uses the current culture.
                key = key.ToLower();
            }

            Object value = ParseParameterValue(xmlParameter, type);
            return (new KeyValuePair<String, Object>(key, value));
        }

        /// <summary>
        /// Parse a parameter value from an xml element
        /// </summary>
        /// <param name="xmlParameter"></param>
        /// <returns></returns>
        private static Object ParseParameterValue(XElement xmlParameter, String typeName)
        {
            String lowerTypeName = typeName.ToLower();
            String mainValue = xmlParameter.Attribute("value").Value;
            // Type names are matched case-insensitively; an unknown type falls back to the raw
            // string value.
            switch (lowerTypeName)
            {
                case "string": return (mainValue);
                case "bool": return (bool.Parse(mainValue));
                case "int": return (int.Parse(mainValue));
                case "long": return (long.Parse(mainValue));
                case "float": return (float.Parse(mainValue, CultureInfo.InvariantCulture));
                default:
                    break;
            }
            return (mainValue);
        }
        #endregion // Private Methods
    }
}
