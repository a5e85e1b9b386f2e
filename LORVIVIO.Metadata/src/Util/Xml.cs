/*
 * Builds XML nodes through two parallel sets of overloads, one on the System.Xml DOM and one on
 * LINQ to XML. DOM overloads need the owning XmlDocument as the factory for every element and
 * attribute, while the XElement overloads create free-standing nodes. In both, a helper creates a
 * node, fills in its attributes, text or child elements, appends it to the given parent and
 * returns it so callers can keep nesting. Float components are written in round-trip "r" format,
 * colours can instead be packed into one 32-bit number, and FindChildNodeWithAttr searches back
 * down for a direct child by attribute value.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using LORVIVIO.Base.Math;

namespace LORVIVIO.Metadata.Util
{
    /// <summary>
    /// 
    /// </summary>
    public static class Xml
    {
        /// <summary>
        /// Create a general xml document with the specified key root name.
        /// </summary>
        /// <param name="rootName"></param>
        /// <returns></returns>
        public static XmlDocument CreateDocument(String rootName, out XmlElement xmlRoot)
        {
            // The declaration is appended before the root because it has to be the document's
            // first node; an XmlDocument takes only one root element, so all later content goes
            // under xmlRoot.
            XmlDocument xmlDoc = new XmlDocument();
            XmlDeclaration xmlDecl = xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);
            xmlDoc.AppendChild(xmlDecl);

            // The root is also handed back through xmlRoot so callers can add children without
            // looking it up.
            xmlRoot = xmlDoc.CreateElement(rootName);
            xmlDoc.AppendChild(xmlRoot);

            return xmlDoc;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="xmlDoc"></param>
        /// <param name="xmlParent"></param>
        /// <param name="elemName"></param>
        /// <param name="attrName"></param>
        /// <param name="value"></param>
        public static XmlElement CreateElementWithAttribute<T>(XmlDocument xmlDoc, XmlElement xmlParent, string elemName, string attrName, T value)
        {
            XmlElement xmlElem = xmlDoc.CreateElement(elemName);
            XmlAttribute xmlAttr = xmlDoc.CreateAttribute(attrName);
            // value becomes text through its own ToString, so it must not be null, and the text
            // follows that type's formatting, which for numeric types is the current culture's.
            xmlAttr.Value = value.ToString();

            xmlElem.Attributes.Append(xmlAttr);
            // A null parent leaves the element detached for the caller to attach later; a non-null
            // parent must belong to xmlDoc, because the DOM rejects nodes created by another
            // document.
            if (null != xmlParent)
                xmlParent.AppendChild(xmlElem);

            return xmlElem;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="xmlParent"></param>
        /// <param name="elemName"></param>
        /// <param name="attrName"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static System.Xml.Linq.XElement CreateElementWithAttribute<T>(XElement xmlParent, string elemName, string attrName, T value)
        {
            System.Xml.Linq.XElement xmlElem = new XElement(elemName);
            // Same result as the DOM overload, but no document is needed: the XElement is created
            // free-standing and joins a tree only when added to xmlParent.
            System.Xml.Linq.XAttribute xmlAttr = new XAttribute(attrName, value.ToString());
            xmlElem.Add(xmlAttr);
            if (null != xmlParent)
                xmlParent.Add(xmlElem);
            return xmlElem;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="xmlDoc"></param>
        /// <param name="xmlParent"></param>
        /// <param name="elemName"></param>
        /// <param name="value"></param>
        public static XmlElement CreateElementWithValueAttribute<T>(XmlDocument xmlDoc, XmlElement xmlParent, string elemName, T value)
        {
            // Shorthand for an attribute named "value"; the colour helpers below write their
            // packed numbers through it.
            return (CreateElementWithAttribute(xmlDoc, xmlParent, elemName, "value", value));
        }

        /// <summary>
        /// 
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="xmlParent"></param>
        /// <param name="elemName"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static System.Xml.Linq.XElement CreateElementWithValueAttribute<T>(XElement xmlParent, string elemName, T value)
        {
            return (CreateElementWithAttribute(xmlParent, elemName, "value", value));
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="xmlDoc"></param>
        /// <param name="xmlParent"></param>
        /// <param name="elemName"></param>
        /// <param name="value"></param>
        public static XmlElement CreateElementWithVectorAttributes(XmlDocument xmlDoc, XmlElement xmlParent, string elemName, Vector2f value)
        {
            // Each component becomes its own attribute, x then y, formatted with "r" so the text
            // parses back to the same float; String.Format gets no culture here, so the decimal
            // separator follows the current culture.
            XmlElement xmlElem = xmlDoc.CreateElement(elemName);

            XmlAttribute xmlAttr1 = xmlDoc.CreateAttribute("x");
            xmlAttr1.Value = String.Format("{0:r}", value.X);
            xmlElem.Attributes.Append(xmlAttr1);

            XmlAttribute xmlAttr2 = xmlDoc.CreateAttribute("y");
            xmlAttr2.Value = String.Format("{0:r}", value.Y);
            xmlElem.Attributes.Append(xmlAttr2);
            // There is no null check here, unlike CreateElementWithAttribute, so xmlParent must
            // not be null.
            xmlParent.AppendChild(xmlElem);

            return xmlElem;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="xmlParent"></param>
        /// <param name="elemName"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static System.Xml.Linq.XElement CreateElementWithVectorAttributes(XElement xmlParent, string elemName, Vector2f value)
        {
            // Mirrors the DOM Vector2f overload: attributes x and y in round-trip format, and
            // xmlParent must not be null.
            System.Xml.Linq.XElement xmlElem = new XElement(elemName);
            System.Xml.Linq.XAttribute xmlAttr1 = new XAttribute("x", String.Format("{0:r}", value.X));
            xmlElem.Add(xmlAttr1);
            System.Xml.Linq.XAttribute xmlAttr2 = new XAttribute("y", String.Format("{0:r}", value.Y));
            xmlElem.Add(xmlAttr2);
            xmlParent.Add(xmlElem);

            return xmlElem;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="xmlDoc"></param>
        /// <param name="xmlParent"></param>
        /// <param name="elemName"></param>
        /// <param name="value"></param>
        public static XmlElement CreateElementWithVectorAttributes(XmlDocument xmlDoc, XmlElement xmlParent, string elemName, Vector3f value)
        {
            // Same pattern as the Vector2f overload with a third attribute z, in the order x, y,
            // z.
            XmlElement xmlElem = xmlDoc.CreateElement(elemName);

            XmlAttribute xmlAttr1 = xmlDoc.CreateAttribute("x");
            xmlAttr1.Value = String.Format("{0:r}", value.X);
            xmlElem.Attributes.Append(xmlAttr1);

            XmlAttribute xmlAttr2 = xmlDoc.CreateAttribute("y");
            xmlAttr2.Value = String.Format("{0:r}", value.Y);
            xmlElem.Attributes.Append(xmlAttr2);

            XmlAttribute xmlAttr3 = xmlDoc.CreateAttribute("z");
            xmlAttr3.Value = String.Format("{0:r}", value.Z);
            xmlElem.Attributes.Append(xmlAttr3);
            xmlParent.AppendChild(xmlElem);

            return xmlElem;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="xmlParent"></param>
        /// <param name="elemName"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static System.Xml.Linq.XElement CreateElementWithVectorAttributes(XElement xmlParent, string elemName, Vector3f value)
        {
            // Same three attributes as the DOM Vector3f overload, added to a free-standing
            // XElement.
            System.Xml.Linq.XElement xmlElem = new XElement(elemName);
            System.Xml.Linq.XAttribute xmlAttr1 = new XAttribute("x",String.Format("{0:r}", value.X));
            xmlElem.Add(xmlAttr1);
            System.Xml.Linq.XAttribute xmlAttr2 = new XAttribute("y", String.Format("{0:r}", value.Y));
            xmlElem.Add(xmlAttr2);
            System.Xml.Linq.XAttribute xmlAttr3 = new XAttribute("z", String.Format("{0:r}", value.Z));
            xmlElem.Add(xmlAttr3);
            xmlParent.Add(xmlElem);

            return xmlElem;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="xmlDoc"></param>
        /// <param name="xmlParent"></param>
        /// <param name="elemName"></param>
        /// <param name="value"></param>
        public static XmlElement CreateElementWithVectorAttributes(XmlDocument xmlDoc, XmlElement xmlParent, string elemName, Vector4f value)
        {
            // Four attributes are added in the order x, y, z, w, and that order is kept in the
            // written output.
            XmlElement xmlElem = xmlDoc.CreateElement(elemName);

            XmlAttribute xmlAttr1 = xmlDoc.CreateAttribute("x");
            xmlAttr1.Value = String.Format("{0:r}", value.X);
            xmlElem.Attributes.Append(xmlAttr1);

            XmlAttribute xmlAttr2 = xmlDoc.CreateAttribute("y");
            xmlAttr2.Value = String.Format("{0:r}", value.Y);
            xmlElem.Attributes.Append(xmlAttr2);

            XmlAttribute xmlAttr3 = xmlDoc.CreateAttribute("z");
            xmlAttr3.Value = String.Format("{0:r}", value.Z);
            xmlElem.Attributes.Append(xmlAttr3);

            XmlAttribute xmlAttr4 = xmlDoc.CreateAttribute("w");
            xmlAttr4.Value = String.Format("{0:r}", value.W);
            xmlElem.Attributes.Append(xmlAttr4);

            xmlParent.AppendChild(xmlElem);

            return xmlElem;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="xmlParent"></param>
        /// <param name="elemName"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static System.Xml.Linq.XElement CreateElementWithVectorAttributes(XElement xmlParent, string elemName, Vector4f value)
        {
            // Same four attributes as the DOM Vector4f overload; xmlParent must not be null.
            System.Xml.Linq.XElement xmlElem = new XElement(elemName);
            System.Xml.Linq.XAttribute xmlAttr1 = new XAttribute("x", String.Format("{0:r}", value.X));
            xmlElem.Add(xmlAttr1);
            System.Xml.Linq.XAttribute xmlAttr2 = new XAttribute("y", String.Format("{0:r}", value.Y));
            xmlElem.Add(xmlAttr2);
            System.Xml.Linq.XAttribute xmlAttr3 = new XAttribute("z", String.Format("{0:r}", value.Z));
            xmlElem.Add(xmlAttr3);
            System.Xml.Linq.XAttribute xmlAttr4 = new XAttribute("w", String.Format("{0:r}", value.W));
            xmlElem.Add(xmlAttr4);

            xmlParent.Add(xmlElem);

            return xmlElem;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="xmlDoc"></param>
        /// <param name="xmlParent"></param>
        /// <param name="elemName"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static XmlElement CreateVector3ElementForColour(XmlDocument xmlDoc, XmlElement xmlParent, string elemName, Vector3f value)
        {
            // Writes the colour as plain floats rather than a packed number: a type="color"
            // attribute marks the element, followed by x, y and z taken from value unscaled.
            XmlElement newVec = xmlDoc.CreateElement(elemName);

            XmlAttribute xmlTypeAttr = xmlDoc.CreateAttribute("type");
            xmlTypeAttr.Value = "color";
            newVec.Attributes.Append(xmlTypeAttr);

            XmlAttribute xmlAttr1 = xmlDoc.CreateAttribute("x");
            xmlAttr1.Value = String.Format("{0:r}", value.X);
            newVec.Attributes.Append(xmlAttr1);

            XmlAttribute xmlAttr2 = xmlDoc.CreateAttribute("y");
            xmlAttr2.Value = String.Format("{0:r}", value.Y);
            newVec.Attributes.Append(xmlAttr2);

            XmlAttribute xmlAttr3 = xmlDoc.CreateAttribute("z");
            xmlAttr3.Value = String.Format("{0:r}", value.Z);
            newVec.Attributes.Append(xmlAttr3);

            xmlParent.AppendChild(newVec);

            return newVec;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="xmlParent"></param>
        /// <param name="elemName"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static System.Xml.Linq.XElement CreateVector3ElementForColour(XElement xmlParent, string elemName, Vector3f value)
        {
            System.Xml.Linq.XElement xmlElem = new XElement(elemName);

            // The type attribute is added before the components so it also comes first in the
            // output.
            System.Xml.Linq.XAttribute xmlTypeAttr = new XAttribute("type", "color");
            xmlElem.Add(xmlTypeAttr);

            System.Xml.Linq.XAttribute xmlAttr1 = new XAttribute("x", String.Format("{0:r}", value.X));
            xmlElem.Add(xmlAttr1);
            System.Xml.Linq.XAttribute xmlAttr2 = new XAttribute("y", String.Format("{0:r}", value.Y));
            xmlElem.Add(xmlAttr2);
            System.Xml.Linq.XAttribute xmlAttr3 = new XAttribute("z", String.Format("{0:r}", value.Z));
            xmlElem.Add(xmlAttr3);
            xmlParent.Add(xmlElem);

            return xmlElem;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="xmlDoc"></param>
        /// <param name="xmlParent"></param>
        /// <param name="elemName"></param>
        /// <param name="value"></param>
        public static XmlElement CreateColor32Element(XmlDocument xmlDoc, XmlElement xmlParent, string elemName, Vector3f value, bool scale = true)
        {
            // Packs the three components into one unsigned 32-bit word whose top byte is fixed at
            // 0xFF, with X in bits 16 to 23, Y in bits 8 to 15 and Z in bits 0 to 7.
            UInt32 colour = 0;
            // With scale, components are read as fractions of 1 and multiplied by 255, then
            // truncated by the cast rather than rounded; X 1.0, Y 0.5, Z 0 gives bytes 255, 127, 0
            // and colour 0xFFFF7F00. The 0xFF mask keeps each byte in its slot, so 2.0 gives 510,
            // which wraps to 254.
            if (scale)
            {
                colour = 0xFF000000 | ((UInt32)(value.X * 255.0f) & 0xFF) << 16 | ((UInt32)(value.Y * 255.0f) & 0xFF) << 8 | (((UInt32)(value.Z * 255.0f)) & 0xFF);
            }
            else
            {
                // Without scale, components are taken as byte values from 0 to 255 already and are
                // only truncated and masked.
                colour = 0xFF000000 | ((UInt32)value.X & 0xFF) << 16 | ((UInt32)value.Y & 0xFF) << 8 | ((UInt32)value.Z & 0xFF);
            }
            // The number is passed as a string, so the value attribute holds its decimal form,
            // 4294934272 for the example above, not hex.
            return (CreateElementWithValueAttribute(xmlDoc, xmlParent, elemName, colour.ToString()));
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="xmlParent"></param>
        /// <param name="elemName"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static System.Xml.Linq.XElement CreateColor32Element(XElement xmlParent, string elemName, Vector3f value, bool scale = true)
        {
            // Same packing as the DOM Vector3f overload, written through the XElement helpers.
            UInt32 colour = 0;
            if (scale)
            {
                colour = 0xFF000000 | ((UInt32)(value.X * 255.0f) & 0xFF) << 16 | ((UInt32)(value.Y * 255.0f) & 0xFF) << 8 | (((UInt32)(value.Z * 255.0f)) & 0xFF);
            }
            else
            {
                colour = 0xFF000000 | ((UInt32)value.X & 0xFF) << 16 | ((UInt32)value.Y & 0xFF) << 8 | ((UInt32)value.Z & 0xFF);
            }
            return (CreateElementWithValueAttribute(xmlParent, elemName, colour.ToString()));
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="xmlDoc"></param>
        /// <param name="xmlParent"></param>
        /// <param name="elemName"></param>
        /// <param name="value"></param>
        public static XmlElement CreateColor32Element(XmlDocument xmlDoc, XmlElement xmlParent, string elemName, Vector4f value, bool scale = true)
        {
            // The Vector4f version puts W in the top byte instead of a fixed 0xFF; with scale, W
            // 0.5, X 1, Y 0, Z 0 gives 0x7FFF0000, written as 2147418112.
            UInt32 colour = 0;
            if (scale)
            {
                colour = ((UInt32)(value.W * 255.0f) & 0xFF) << 24 | ((UInt32)(value.X * 255.0f) & 0xFF) << 16 | ((UInt32)(value.Y * 255.0f) & 0xFF) << 8 | ((UInt32)(value.Z * 255.0f) & 0xFF);
            }
            else
            {
                colour = ((UInt32)(value.W) & 0xFF) << 24 | ((UInt32)value.X & 0xFF) << 16 | ((UInt32)value.Y & 0xFF) << 8 | ((UInt32)value.Z & 0xFF);
            }
            return (CreateElementWithValueAttribute(xmlDoc, xmlParent, elemName, colour.ToString()));
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="xmlParent"></param>
        /// <param name="elemName"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static System.Xml.Linq.XElement CreateColor32Element(XElement xmlParent, string elemName, Vector4f value, bool scale = true)
        {
            // Same packing as the DOM Vector4f overload, with W in the top byte.
            UInt32 colour = 0;
            if (scale)
            {
                colour = ((UInt32)(value.W * 255.0f) & 0xFF) << 24 | ((UInt32)(value.X * 255.0f) & 0xFF) << 16 | ((UInt32)(value.Y * 255.0f) & 0xFF) << 8 | ((UInt32)(value.Z * 255.0f) & 0xFF);
            }
            else
            {
                colour = ((UInt32)(value.W) & 0xFF) << 24 | ((UInt32)value.X & 0xFF) << 16 | ((UInt32)value.Y & 0xFF) << 8 | ((UInt32)value.Z & 0xFF);
            }
            return (CreateElementWithValueAttribute(xmlParent, elemName, colour.ToString()));
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="xmlDoc"></param>
        /// <param name="xmlParent"></param>
        /// <param name="elemName"></param>
        /// <param name="value"></param>
        public static XmlElement CreateAABBElementForBoundingBox(XmlDocument xmlDoc, XmlElement xmlParent, string elemName, BoundingBox3f value)
        {
            // The min and max children are built under the new element before it is attached, each
            // by the CreateElementWithVectorAttributes overload that fits the type of value.Min
            // and value.Max; xmlParent must not be null.
            XmlElement xmlElem = xmlDoc.CreateElement(elemName);

            CreateElementWithVectorAttributes(xmlDoc, xmlElem, "min", value.Min);
            CreateElementWithVectorAttributes(xmlDoc, xmlElem, "max", value.Max);

            xmlParent.AppendChild(xmlElem);

            return xmlElem;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="xmlParent"></param>
        /// <param name="elemName"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static System.Xml.Linq.XElement CreateAABBElementForBoundingBox(XElement xmlParent, string elemName, BoundingBox3f value)
        {
            // The new element is passed as the parent for min and max, so those calls never see a
            // null parent.
            System.Xml.Linq.XElement xmlElem = new XElement(elemName);
            CreateElementWithVectorAttributes(xmlElem, "min", value.Min);
            CreateElementWithVectorAttributes(xmlElem, "max", value.Max);
            xmlParent.Add(xmlElem);

            return xmlElem;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="xmlDoc"></param>
        /// <param name="xmlParent"></param>
        /// <param name="elemName"></param>
        /// <param name="value"></param>
        public static XmlElement CreateElementWithVectorAttributes(XmlDocument xmlDoc, XmlElement xmlParent, string elemName, Quaternionf value)
        {
            // Quaternions are written the same way as Vector4f, with attributes x, y, z and w in
            // round-trip format.
            XmlElement xmlElem = xmlDoc.CreateElement(elemName);

            XmlAttribute xmlAttr1 = xmlDoc.CreateAttribute("x");
            xmlAttr1.Value = String.Format("{0:r}", value.X);
            xmlElem.Attributes.Append(xmlAttr1);

            XmlAttribute xmlAttr2 = xmlDoc.CreateAttribute("y");
            xmlAttr2.Value = String.Format("{0:r}", value.Y);
            xmlElem.Attributes.Append(xmlAttr2);

            XmlAttribute xmlAttr3 = xmlDoc.CreateAttribute("z");
            xmlAttr3.Value = String.Format("{0:r}", value.Z);
            xmlElem.Attributes.Append(xmlAttr3);

            XmlAttribute xmlAttr4 = xmlDoc.CreateAttribute("w");
            xmlAttr4.Value = String.Format("{0:r}", value.W);
            xmlElem.Attributes.Append(xmlAttr4);

            xmlParent.AppendChild(xmlElem);

            return xmlElem;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="xmlParent"></param>
        /// <param name="elemName"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static System.Xml.Linq.XElement CreateElementWithVectorAttributes(XElement xmlParent, string elemName, Quaternionf value)
        {
            System.Xml.Linq.XElement xmlElem = new XElement(elemName);
            System.Xml.Linq.XAttribute xmlAttr1 = new XAttribute("x", String.Format("{0:r}", value.X));
            xmlElem.Add(xmlAttr1);
            System.Xml.Linq.XAttribute xmlAttr2 = new XAttribute("y", String.Format("{0:r}", value.Y));
            xmlElem.Add(xmlAttr2);
            System.Xml.Linq.XAttribute xmlAttr3 = new XAttribute("z", String.Format("{0:r}", value.Z));
            xmlElem.Add(xmlAttr3);
            System.Xml.Linq.XAttribute xmlAttr4 = new XAttribute("w", String.Format("{0:r}", value.W));
            xmlElem.Add(xmlAttr4);

            xmlParent.Add(xmlElem);

            return xmlElem;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="xmlDoc"></param>
        /// <param name="xmlParent"></param>
        /// <param name="elemName"></param>
        /// <param name="value"></param>
        /// <param name="delimiter"></param>
        public static XmlElement CreateElementWithArrayNodes<T>(XmlDocument xmlDoc, XmlElement xmlParent, string elemName, T[] value, string delimiter = "\n")
        {
            XmlElement xmlElem = xmlDoc.CreateElement(elemName);
            xmlParent.AppendChild(xmlElem);

            return xmlElem;
        }

        /// <summary>
        /// 
        /// <param name="xmlDoc"></param>
        /// <param name="parent"></param>
        /// <param name="elemName"></param>
        /// <param name="text"></param>
        /// </summary>
        public static XmlElement CreateElementWithText(XmlDocument xmlDoc, XmlElement parent, string elemName, string text)
        {
            XmlElement xmlElem = xmlDoc.CreateElement(elemName);
            // Null or empty text adds no text node, so the element is written empty; any escaping
            // of the text happens when the document is written, not here.
            if (!String.IsNullOrEmpty(text))
            {
                XmlText xmlText = xmlDoc.CreateTextNode(text);
                xmlElem.AppendChild(xmlText);
            }

            // With a null parent the element is returned detached.
            if (null != parent)
                parent.AppendChild(xmlElem);

            return xmlElem;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="elemName"></param>
        /// <param name="text"></param>
        /// <returns></returns>
        public static System.Xml.Linq.XElement CreateElementWithText(XElement parent, string elemName, string text)
        {
            System.Xml.Linq.XElement xmlElem = new XElement(elemName);
            // Same rule as the DOM overload: no text node for null or empty text, and a null
            // parent leaves the element detached.
            if (!String.IsNullOrEmpty(text))
            {

                XText xmlText = new XText(text);
                xmlElem.Add(xmlText);
            }
            if (null != parent)
                parent.Add(xmlElem);

            return xmlElem;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="xmlDoc"></param>
        /// <param name="parent"></param>
        /// <param name="comment"></param>
        /// <returns></returns>
        public static XmlComment CreateComment(XmlDocument xmlDoc, XmlElement parent, string comment)
        {
            // The comment node is created by xmlDoc and added to parent only when one is given.
            XmlComment node = xmlDoc.CreateComment(comment);
            if (null != parent)
                parent.AppendChild(node);
            return node;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="comment"></param>
        /// <returns></returns>
        public static System.Xml.Linq.XComment CreateComment(XElement parent, string comment)
        {
            System.Xml.Linq.XComment node = new XComment(comment);
            if (null != parent)
                parent.Add(node);
            return node;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="attr"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public static XmlElement FindChildNodeWithAttr(XmlElement parent, String attr, String val)
        {
            // An element with no child nodes returns null at once; the loop below also returns
            // null when nothing matches.
            if (parent.ChildNodes.Count <= 0)
                return null;

            // ChildNodes also holds text and comment nodes, whose Attributes is null, hence the
            // first check; only direct children are searched and the first match in document order
            // wins.
            foreach (XmlNode node in parent.ChildNodes)
            {
                // The value must match exactly, as a case-sensitive string comparison.
                if (node.Attributes != null &&
                    node.Attributes[attr] != null &&
                    node.Attributes[attr].Value == val)
                {
                    return node as XmlElement;
                }
            }

            return null;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="attr"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public static System.Xml.Linq.XElement FindChildNodeWithAttr(XElement parent, String attr, String val)
        {
            // Elements() yields only direct child elements, so grandchildren are never searched.
            if (!parent.Elements().Any())
                return null;

            foreach (System.Xml.Linq.XElement node in parent.Elements())
            {
                // An element holds at most one attribute of a given name, so First picks that
                // attribute once Count shows it exists; the first matching child in document order
                // is returned.
                if (node.Attributes(attr).Count() != 0 && node.Attributes(attr).First().Value == val)
                    return node;
            }

            return null;
        }
    } // Xml
} // LORVIVIO.Metadata.Util
