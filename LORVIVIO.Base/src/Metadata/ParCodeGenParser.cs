using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace LORVIVIO.Base.Metadata
{
    /// <summary>
    /// 
    /// </summary>
    public static class ParCodeGenParser
    {
        #region Public Static Functions

        /// <summary>
        /// 
        /// </summary>
        /// <param name="xmlElem"></param>
        /// <param name="elemName"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool TryParseString(XElement xmlElem, String elemName, out string value)
        {
            // Only the first direct child with this name is read; a missing child returns false
            // with a null value.
            XElement assetRefElement = xmlElem.Element(elemName);
            if (assetRefElement != null)
            {
                value = assetRefElement.Value;
                return true;
            }
            value = null;
            return (false);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="xmlElem"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool TryParseString(XElement xmlElem, out string value)
        {
            // An element that is present but empty gives true with an empty string, not false.
            if (xmlElem != null)
            {
                value = xmlElem.Value;
                return true;
            }
            value = null;
            return (false);
        }
        
        /// <summary>
        /// 
        /// </summary>
        /// <param name="xmlElem"></param>
        /// <param name="elemName"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool TryParseGuid(XElement xmlElem, String elemName, out Guid value)
        {
            // A missing child element returns false with an empty Guid.
            XElement guidElement = xmlElem.Element(elemName);
            if (guidElement != null)
            {
                return (Guid.TryParse(guidElement.Value, out value));
            }
            value = Guid.Empty;
            return (false);
        }
        
        /// <summary>
        /// 
        /// </summary>
        /// <param name="xmlElem"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool TryParseGuid(XElement xmlElem, out Guid value)
        {
            return (Guid.TryParse(xmlElem.Value, out value));
        }
        
        /// <summary>
        /// Try parsing an bool value
        /// </summary>
        /// <param name="xmlElem"></param>
        /// <param name="elemName"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        [Obsolete("Use overload instead for 'value' attribute.")]
        public static bool TryParseValue(XElement xmlElem, String elemName, out bool value)
        {
            // Reads the child element text; the attribute overload below is the preferred form.
            XElement valueElement = xmlElem.Element(elemName);
            if (valueElement != null)
            {
                return (bool.TryParse(valueElement.Value, out value));
            }
            value = false;
            return (false);
        }

        /// <summary>
        /// Try parsing an bool value
        /// </summary>
        /// <param name="xmlElem"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool TryParseValue(XElement xmlElem, out bool value)
        {
            XAttribute valueAttribute = xmlElem.Attribute("value");
            if (valueAttribute != null)
            {
                // bool.TryParse accepts only "True"/"False" in any case and around white space, so
                // "1" or "yes" fails.
                return (bool.TryParse(valueAttribute.Value, out value));
            }
            value = false;
            return (false);
        }

        /// <summary>
        /// Try parsing an int value
        /// </summary>
        /// <param name="xmlElem"></param>
        /// <param name="elemName"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        [Obsolete("Use overload instead for 'value' attribute.")]
        public static bool TryParseValue(XElement xmlElem, String elemName, out int value)
        {
            XElement valueElement = xmlElem.Element(elemName);
            if (valueElement != null)
            {
                return (int.TryParse(valueElement.Value, out value));
            }
            value = 0;
            return (false);
        }

        /// <summary>
        /// Try parsing an int value
        /// </summary>
        /// <param name="xmlElem"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool TryParseValue(XElement xmlElem, out int value)
        {
            XAttribute valueAttribute = xmlElem.Attribute("value");
            if (valueAttribute != null)
            {
                // Parsing uses the current culture, so thousands separators or signs follow the
                // machine settings.
                return (int.TryParse(valueAttribute.Value, out value));
            }
            value = 0;
            return (false);
        }

        /// <summary>
        /// Try parsing an int array value
        /// </summary>
        /// <param name="xmlElem"></param>
        /// <param name="elemName"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        public static bool TryParseValueArray(XElement xmlElem, String elemName, out int[] values)
        {
            XElement valueElements = xmlElem.Element(elemName);
            if (valueElements != null)
            {
                string elementText = valueElements.Value;
                // Tabs are not separators, so "1\t2" is one token and makes the parse fail.
                string[] splitValues = elementText.Split(new char[] { ' ', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                List<int> returnVal = new List<int>();
                
                foreach (string s in splitValues)
                {
                    int value;
                    if (int.TryParse(s, out value))
                    {
                        returnVal.Add(value);
                    }
                    else
                    {
                        // On a bad token the values parsed before it are still returned, e.g. "1 2
                        // x 3" gives {1, 2} with false.
                        values = returnVal.ToArray();
                        return (false);
                    }
                }

                values = returnVal.ToArray();
                return (true);
            }

            // A missing element gives an empty array, never null, so callers can iterate without a
            // check.
            values = new int[0];
            return (false);
        }

        /// <summary>
        /// Try parsing an float value
        /// </summary>
        /// <param name="xmlElem"></param>
        /// <param name="elemName"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        [Obsolete("Use overload instead for 'value' attribute.")]
        public static bool TryParseValue(XElement xmlElem, String elemName, out float value)
        {
            XElement valueElement = xmlElem.Element(elemName);
            if (valueElement != null)
            {
                // The invariant culture is used, so '.' is always the decimal separator.
                return (float.TryParse(valueElement.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value));
            }
            value = 0.0f;
            return (false);
        }

        /// <summary>
        /// Try parsing an float value
        /// </summary>
        /// <param name="xmlElem"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool TryParseValue(XElement xmlElem, out float value)
        {
            XAttribute valueAttribute = xmlElem.Attribute("value");
            if (valueAttribute != null)
            {
                return (float.TryParse(valueAttribute.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value));
            }
            value = 0.0f;
            return (false);
        }

        /// <summary>
        /// Try parsing an float array value
        /// </summary>
        /// <param name="xmlElem"></param>
        /// <param name="elemName"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        public static bool TryParseValueArray(XElement xmlElem, String elemName, out float[] values)
        {
            XElement valueElements = xmlElem.Element(elemName);
            if (valueElements != null)
            {
                String elementText = valueElements.Value;
                string[] splitValues = elementText.Split(new char[] { ' ', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                List<float> returnVal = new List<float>();

                foreach (string s in splitValues)
                {
                    float value;
                    if (float.TryParse(s, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value))
                    {
                        returnVal.Add(value);
                    }
                    else
                    {
                        // As with the int version, earlier good values are returned alongside
                        // false.
                        values = returnVal.ToArray();
                        return (false);
                    }
                }

                values = returnVal.ToArray();
                return (true);
            }

            values = new float[0];
            return (false);
        }
        #endregion
    }
}
