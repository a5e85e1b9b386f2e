// Stand-in for the native rage clip metadata (crMetadataExtractor, crTags, crTag, crProperties, crProperty,
// crPropertyAttribute and the ClipXML forms): a clip's duration, tags and properties, read from and written to
// a clip file. The stand-in's clip file is XML:
//   <clip duration="1.5">
//     <property name="P"><attribute name="A" type="string">text</attribute></property>
//     <tag start="0.1" end="0.2"><property name="T">...</property></tag>
//   </clip>
// Attribute types: string, float, int, bool.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

// Each native struct's slot (m_Object) is written through pointers by NativeHandle, never by assignment.
#pragma warning disable 0649

namespace rage
{
    public struct crMetadataExtractor { internal IntPtr m_Object; }
    public struct crTags { internal IntPtr m_Object; }
    public struct crTag { internal IntPtr m_Object; }
    public struct crProperties { internal IntPtr m_Object; }
    public struct crProperty { internal IntPtr m_Object; }
    public struct crPropertyAttribute { internal IntPtr m_Object; }
    public struct crPropertyAttributeFloat { internal IntPtr m_Object; }
    public struct ClipXML { internal IntPtr m_Object; }
    public struct PropertyXML { internal IntPtr m_Object; }
    public struct PropertyAttributeXML { internal IntPtr m_Object; }

    /// <summary>A typed property attribute.</summary>
    internal sealed class AttributeData
    {
        public string Name = String.Empty;
        public string Type = "string";
        public string Value = String.Empty;

        public AttributeData Copy()
        {
            return new AttributeData { Name = Name, Type = Type, Value = Value };
        }
    }

    /// <summary>A property: a name and attributes. As a tag it also has a start and an end (phases 0 to 1).</summary>
    internal sealed class PropertyData
    {
        public string Name = String.Empty;
        public readonly List<AttributeData> Attributes = new List<AttributeData>();
        public bool IsTag;
        public float Start;
        public float End;

        public PropertyData Copy()
        {
            PropertyData copy = new PropertyData { Name = Name, IsTag = IsTag, Start = Start, End = End };
            copy.Attributes.AddRange(Attributes.Select(a => a.Copy()));
            return copy;
        }
    }

    /// <summary>A clip's metadata: duration, tags and properties, and the clip file they are read from and written to.</summary>
    internal sealed class ClipData
    {
        public readonly AttributeData Duration = new AttributeData { Name = "duration", Type = "float", Value = "0" };
        public readonly List<PropertyData> Tags = new List<PropertyData>();
        public readonly List<PropertyData> Properties = new List<PropertyData>();

        public bool Load(string filename)
        {
            XDocument document;
            try
            {
                document = XDocument.Load(filename);
            }
            catch (Exception)
            {
                return false;
            }
            if (document.Root.Name.LocalName != "clip")
                return false;
            Tags.Clear();
            Properties.Clear();
            Duration.Value = (string)document.Root.Attribute("duration") ?? "0";
            foreach (XElement element in document.Root.Elements())
            {
                if (element.Name.LocalName == "property")
                {
                    Properties.Add(ReadProperty(element));
                }
                else if (element.Name.LocalName == "tag")
                {
                    PropertyData tag = ReadProperty(element.Element("property") ?? new XElement("property"));
                    tag.IsTag = true;
                    tag.Start = Single.Parse((string)element.Attribute("start") ?? "0", CultureInfo.InvariantCulture);
                    tag.End = Single.Parse((string)element.Attribute("end") ?? "0", CultureInfo.InvariantCulture);
                    Tags.Add(tag);
                }
            }
            return true;
        }

        private static PropertyData ReadProperty(XElement element)
        {
            PropertyData property = new PropertyData { Name = (string)element.Attribute("name") ?? String.Empty };
            foreach (XElement attribute in element.Elements("attribute"))
            {
                property.Attributes.Add(new AttributeData
                {
                    Name = (string)attribute.Attribute("name") ?? String.Empty,
                    Type = (string)attribute.Attribute("type") ?? "string",
                    Value = attribute.Value
                });
            }
            return property;
        }

        public bool Save(string filename)
        {
            XElement root = new XElement("clip", new XAttribute("duration", Duration.Value));
            foreach (PropertyData tag in Tags)
            {
                root.Add(new XElement("tag",
                    new XAttribute("start", tag.Start.ToString("R", CultureInfo.InvariantCulture)),
                    new XAttribute("end", tag.End.ToString("R", CultureInfo.InvariantCulture)),
                    WriteProperty(tag)));
            }
            foreach (PropertyData property in Properties)
                root.Add(WriteProperty(property));
            try
            {
                new XDocument(root).Save(filename);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static XElement WriteProperty(PropertyData property)
        {
            return new XElement("property", new XAttribute("name", property.Name),
                property.Attributes.Select(a => new XElement("attribute",
                    new XAttribute("name", a.Name), new XAttribute("type", a.Type), a.Value)));
        }
    }

    /// <summary>The native list objects of an extractor: each points back at its clip.</summary>
    internal sealed class ClipList
    {
        public readonly ClipData Clip;
        public readonly bool Tags;

        public ClipList(ClipData clip, bool tags)
        {
            Clip = clip;
            Tags = tags;
        }

        public List<PropertyData> Items { get { return Tags ? Clip.Tags : Clip.Properties; } }
    }
}
