// Stand-in for the native rage functions and the native helpers of the C++/CLI assembly LORVIVIO.ManagedRage
// that its managed classes call unqualified (clip metadata, tokenizer, string hash).
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;

namespace rage
{
    public static unsafe partial class Globals
    {
        #region Engine and memory
        /// <summary>Initialises the clip subsystem; the stand-in has nothing to set up.</summary>
        public static void clip_init()
        {
        }

        /// <summary>Native operator new: raw zeroed storage of the given size.</summary>
        public static void* cnew_size_t(uint size)
        {
            IntPtr block = Marshal.AllocHGlobal((int)Math.Max(size, (uint)IntPtr.Size));
            for (int i = 0; i < size; ++i)
                ((byte*)block)[i] = 0;
            return (void*)block;
        }

        private static string Str(sbyte* s)
        {
            return s == null ? String.Empty : new string(s);
        }
        #endregion

        #region Clip extractor
        private sealed class Extractor
        {
            public readonly ClipData Clip = new ClipData();
            public crTags* Tags;
            public crProperties* Properties;
            public crPropertyAttributeFloat* Duration;
        }

        public static crMetadataExtractor* new_extractor()
        {
            Extractor extractor = new Extractor();
            extractor.Tags = (crTags*)NativeHandle.New(new ClipList(extractor.Clip, true));
            extractor.Properties = (crProperties*)NativeHandle.New(new ClipList(extractor.Clip, false));
            extractor.Duration = (crPropertyAttributeFloat*)NativeHandle.New(extractor.Clip.Duration);
            return (crMetadataExtractor*)NativeHandle.New(extractor);
        }

        public static void delete_extractor(crMetadataExtractor* extractor)
        {
            Extractor data = NativeHandle.Get<Extractor>(extractor);
            NativeHandle.Delete(data.Tags);
            NativeHandle.Delete(data.Properties);
            NativeHandle.Delete(data.Duration);
            NativeHandle.Delete(extractor);
        }

        public static crTags* get_tags(crMetadataExtractor* extractor) { return NativeHandle.Get<Extractor>(extractor).Tags; }
        public static crProperties* get_properties(crMetadataExtractor* extractor) { return NativeHandle.Get<Extractor>(extractor).Properties; }
        public static crPropertyAttributeFloat* get_duration_attribute(crMetadataExtractor* extractor) { return NativeHandle.Get<Extractor>(extractor).Duration; }

        /// <summary>Reads the clip file's tags, properties and duration into the extractor's lists.</summary>
        public static bool load_clip(crMetadataExtractor* extractor, sbyte* filename)
        {
            return NativeHandle.Get<Extractor>(extractor).Clip.Load(Str(filename));
        }

        /// <summary>Writes the extractor's tags, properties and duration to the clip file.</summary>
        public static bool save_clip(crMetadataExtractor* extractor, sbyte* filename)
        {
            return NativeHandle.Get<Extractor>(extractor).Clip.Save(Str(filename));
        }
        #endregion

        #region Tag and property lists
        public static void flush_v_tag(crTags* tags) { NativeHandle.Get<ClipList>(tags).Items.Clear(); }
        public static void flush_v_prop(crProperties* properties) { NativeHandle.Get<ClipList>(properties).Items.Clear(); }

        /// <summary>Adds the tag to the list; the list takes the tag's block and frees it.</summary>
        public static void add_v_tag(crTags* tags, crTag* tag)
        {
            NativeHandle.Get<ClipList>(tags).Items.Add(NativeHandle.Get<PropertyData>(tag));
            NativeHandle.Delete(tag);
        }

        /// <summary>Adds the property to the list; the list takes the property's block and frees it.</summary>
        public static void add_v_prop(crProperties* properties, crProperty* property)
        {
            NativeHandle.Get<ClipList>(properties).Items.Add(NativeHandle.Get<PropertyData>(property));
            NativeHandle.Delete(property);
        }

        public static int get_tag_count(crTags* tags) { return NativeHandle.Get<ClipList>(tags).Items.Count; }
        public static int get_property_count(crProperties* properties) { return NativeHandle.Get<ClipList>(properties).Items.Count; }

        /// <summary>A new block referring to the tag at index; the caller frees it with delete_tag.</summary>
        public static crTag* get_tag(crTags* tags, int index) { return (crTag*)NativeHandle.New(NativeHandle.Get<ClipList>(tags).Items[index]); }

        /// <summary>A new block referring to the property at index; the caller frees it with delete_property.</summary>
        public static crProperty* get_property(crProperties* properties, int index) { return (crProperty*)NativeHandle.New(NativeHandle.Get<ClipList>(properties).Items[index]); }

        public static void delete_tag(crTag* tag) { NativeHandle.Delete(tag); }
        public static void delete_property(crProperty* property) { NativeHandle.Delete(property); }
        #endregion

        #region Tags, properties and attributes
        /// <summary>Constructs a tag in the raw storage.</summary>
        public static crTag* dcast_crTag(crTag* storage) { return (crTag*)NativeHandle.Bind(storage, new PropertyData { IsTag = true }); }

        public static void set_start_and_end(crTag* tag, float start, float end)
        {
            PropertyData data = NativeHandle.Get<PropertyData>(tag);
            data.Start = start;
            data.End = end;
        }

        /// <summary>Gives the tag the property's name and attributes; the tag takes the property's block and frees it.</summary>
        public static void set_property(crTag* tag, crProperty* property)
        {
            PropertyData data = NativeHandle.Get<PropertyData>(tag);
            PropertyData source = NativeHandle.Get<PropertyData>(property);
            data.Name = source.Name;
            data.Attributes.Clear();
            data.Attributes.AddRange(source.Attributes);
            NativeHandle.Delete(property);
        }

        public static float get_start(crTag* tag) { return NativeHandle.Get<PropertyData>(tag).Start; }
        public static float get_end(crTag* tag) { return NativeHandle.Get<PropertyData>(tag).End; }

        /// <summary>A new block referring to the tag's property; the caller frees it with delete_property.</summary>
        public static crProperty* get_tag_property(crTag* tag) { return (crProperty*)NativeHandle.New(NativeHandle.Get<PropertyData>(tag)); }

        /// <summary>Constructs a property in the raw storage.</summary>
        public static crProperty* dcast_crProperty(crProperty* storage) { return (crProperty*)NativeHandle.Bind(storage, new PropertyData()); }

        /// <summary>Copies the name; the caller's buffer is not kept.</summary>
        public static void set_name(crProperty* property, sbyte* name) { NativeHandle.Get<PropertyData>(property).Name = Str(name); }
        public static sbyte* get_name(crProperty* property) { return NativeHandle.Str(NativeHandle.Get<PropertyData>(property).Name); }

        /// <summary>Adds the attribute; the property takes the attribute's block and frees it.</summary>
        public static void add_attributes_crProperty(crProperty* property, crPropertyAttribute* attribute)
        {
            NativeHandle.Get<PropertyData>(property).Attributes.Add(NativeHandle.Get<AttributeData>(attribute));
            NativeHandle.Delete(attribute);
        }

        public static int get_attribute_count(crProperty* property) { return NativeHandle.Get<PropertyData>(property).Attributes.Count; }

        /// <summary>A new block holding a copy of the attribute at index; the caller frees it with delete_attribute.</summary>
        public static crPropertyAttribute* get_attribute(crProperty* property, int index)
        {
            return (crPropertyAttribute*)NativeHandle.New(NativeHandle.Get<PropertyData>(property).Attributes[index].Copy());
        }

        public static crPropertyAttribute* new_attribute_string(sbyte* name, sbyte* value)
        {
            return (crPropertyAttribute*)NativeHandle.New(new AttributeData { Name = Str(name), Type = "string", Value = Str(value) });
        }

        public static crPropertyAttribute* clone_attribute(crPropertyAttribute* attribute)
        {
            return (crPropertyAttribute*)NativeHandle.New(NativeHandle.Get<AttributeData>(attribute).Copy());
        }

        public static void delete_attribute(crPropertyAttribute* attribute) { NativeHandle.Delete(attribute); }
        public static sbyte* get_attribute_name(crPropertyAttribute* attribute) { return NativeHandle.Str(NativeHandle.Get<AttributeData>(attribute).Name); }
        public static bool is_attribute_string(crPropertyAttribute* attribute) { return NativeHandle.Get<AttributeData>(attribute).Type == "string"; }
        public static sbyte* get_attribute_string(crPropertyAttribute* attribute) { return NativeHandle.Str(NativeHandle.Get<AttributeData>(attribute).Value); }

        public static float get_float(crPropertyAttributeFloat* attribute)
        {
            return Single.Parse(NativeHandle.Get<AttributeData>(attribute).Value, CultureInfo.InvariantCulture);
        }
        #endregion

        #region Clip XML
        public static ClipXML* new_clip_xml() { return (ClipXML*)NativeHandle.New(new ClipData()); }
        public static void delete_clip_xml(ClipXML* clip) { NativeHandle.Delete(clip); }
        public static bool load_clip_xml(ClipXML* clip, sbyte* filename) { return NativeHandle.Get<ClipData>(clip).Load(Str(filename)); }
        public static bool save_clip_xml(ClipXML* clip, sbyte* filename) { return NativeHandle.Get<ClipData>(clip).Save(Str(filename)); }

        /// <summary>Commits the clip's float attributes (its duration); the stand-in keeps them committed.</summary>
        public static void commit_attributes_float_xml(ClipXML* clip)
        {
        }

        public static void flush_properties_xml(ClipXML* clip)
        {
            ClipData data = NativeHandle.Get<ClipData>(clip);
            data.Tags.Clear();
            data.Properties.Clear();
        }

        /// <summary>Adds a property (or, when it has a start and end, a tag); the clip takes its block and frees it.</summary>
        public static void add_properties_xml(ClipXML* clip, PropertyXML* property)
        {
            ClipData data = NativeHandle.Get<ClipData>(clip);
            PropertyData item = NativeHandle.Get<PropertyData>(property);
            (item.IsTag ? data.Tags : data.Properties).Add(item);
            NativeHandle.Delete(property);
        }

        /// <summary>The clip's tags followed by its properties.</summary>
        public static int get_properties_xml_count(ClipXML* clip)
        {
            ClipData data = NativeHandle.Get<ClipData>(clip);
            return data.Tags.Count + data.Properties.Count;
        }

        /// <summary>A new block referring to the item at index (tags first); the caller frees it with delete_property.</summary>
        public static crProperty* get_properties_xml(ClipXML* clip, int index)
        {
            ClipData data = NativeHandle.Get<ClipData>(clip);
            return (crProperty*)NativeHandle.New(index < data.Tags.Count ? data.Tags[index] : data.Properties[index - data.Tags.Count]);
        }

        /// <summary>Whether the item is a tag, and its start and end.</summary>
        public static bool is_tag(crProperty* property, float* start, float* end)
        {
            PropertyData data = NativeHandle.Get<PropertyData>(property);
            *start = data.Start;
            *end = data.End;
            return data.IsTag;
        }

        public static float get_duration_xml(ClipXML* clip)
        {
            return Single.Parse(NativeHandle.Get<ClipData>(clip).Duration.Value, CultureInfo.InvariantCulture);
        }

        public static PropertyXML* dcast_prop_xml(PropertyXML* storage) { return (PropertyXML*)NativeHandle.Bind(storage, new PropertyData()); }
        public static void set_name_prop_xml(PropertyXML* property, sbyte* name) { NativeHandle.Get<PropertyData>(property).Name = Str(name); }

        /// <summary>Makes the XML property a tag with the given start and end.</summary>
        public static void set_tag_xml(PropertyXML* property, float start, float end)
        {
            PropertyData data = NativeHandle.Get<PropertyData>(property);
            data.IsTag = true;
            data.Start = start;
            data.End = end;
        }

        /// <summary>Adds the attribute; the property takes the attribute's block and frees it.</summary>
        public static void add_attributes_prop_xml(PropertyXML* property, PropertyAttributeXML* attribute)
        {
            NativeHandle.Get<PropertyData>(property).Attributes.Add(NativeHandle.Get<AttributeData>(attribute));
            NativeHandle.Delete(attribute);
        }

        /// <summary>The XML form of an attribute; takes the attribute's block.</summary>
        public static PropertyAttributeXML* to_attribute_xml(crPropertyAttribute* attribute)
        {
            return (PropertyAttributeXML*)attribute;
        }
        #endregion

        #region Tokenizers
        private static AsciiTokenizerData Tok(void* tokenizer) { return NativeHandle.Get<AsciiTokenizerData>(tokenizer); }

        /// <summary>Opens the file for reading, or, with create, makes a tokenizer that writes it on save.</summary>
        public static fiAsciiTokenizer* new_ascii_tokenizer(sbyte* filename, bool create)
        {
            return (fiAsciiTokenizer*)NativeHandle.New(new AsciiTokenizerData(Str(filename), create));
        }

        public static void delete_tokenizer(fiBaseTokenizer* tokenizer) { NativeHandle.Delete(tokenizer); }

        /// <summary>Reads the next token and fails unless it is match.</summary>
        public static void baseTokenizer_MatchToken(fiBaseTokenizer* tokenizer, sbyte* match) { Tok(tokenizer).Match(Str(match)); }

        /// <summary>Whether the next token is check (ordinal); consumes it on a match when asked.</summary>
        public static bool baseTokenizer_CheckToken(fiBaseTokenizer* tokenizer, sbyte* check, bool consume)
        {
            return Tok(tokenizer).Check(Str(check), consume, StringComparison.Ordinal);
        }

        /// <summary>CheckToken, ignoring case.</summary>
        public static bool baseTokenizer_CheckIToken(fiBaseTokenizer* tokenizer, sbyte* check, bool consume)
        {
            return Tok(tokenizer).Check(Str(check), consume, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Copies the next token, cut to size - 1 characters, into buffer; returns its length (0 at the end).</summary>
        public static int baseTokenizer_GetToken(fiBaseTokenizer* tokenizer, sbyte* buffer, int size)
        {
            byte[] token = Encoding.Default.GetBytes(Tok(tokenizer).Next() ?? String.Empty);
            int length = Math.Max(0, Math.Min(token.Length, size - 1));
            for (int i = 0; i < length; ++i)
                buffer[i] = (sbyte)token[i];
            if (size > 0)
                buffer[length] = 0;
            return length;
        }

        public static int baseTokenizer_GetInt(fiBaseTokenizer* tokenizer) { return Tok(tokenizer).NextInt(); }
        public static float baseTokenizer_GetFloat(fiBaseTokenizer* tokenizer) { return Tok(tokenizer).NextFloat(); }
        public static uint asciiTokenizer_GetHexU32(fiAsciiTokenizer* tokenizer, bool error) { return Tok(tokenizer).NextHex(error); }

        /// <summary>Writes the text as it is.</summary>
        public static void baseTokenizer_Put(fiBaseTokenizer* tokenizer, sbyte* text) { Tok(tokenizer).Put(Str(text)); }
        public static void baseTokenizer_StartLine(fiBaseTokenizer* tokenizer) { Tok(tokenizer).StartLine(); }
        public static void baseTokenizer_EndLine(fiBaseTokenizer* tokenizer) { Tok(tokenizer).EndLine(); }
        public static void baseTokenizer_Indent(fiBaseTokenizer* tokenizer, int change) { Tok(tokenizer).Indent(change); }
        public static bool asciiTokenizer_Save(fiAsciiTokenizer* tokenizer) { return Tok(tokenizer).Save(); }
        #endregion

        #region String hash
        /// <summary>The one-at-a-time hash of the NUL-terminated string, starting from seed.</summary>
        public static uint atStringHash(sbyte* text, uint seed)
        {
            uint hash = seed;
            for (sbyte* c = text; c != null && *c != 0; ++c)
            {
                hash += (byte)*c;
                hash += hash << 10;
                hash ^= hash >> 6;
            }
            hash += hash << 3;
            hash ^= hash >> 11;
            hash += hash << 15;
            return hash;
        }
        #endregion
    }
}
