using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Xml;
using LORVIVIO.Base.Editor;
using LORVIVIO.Configuration;
using LORVIVIO.Metadata.Data;
using LORVIVIO.Metadata.Parser;

namespace LORVIVIO.Metadata.Model
{
    /// <summary>
    /// A metadata (.meta) file: one instance of a Structure definition, read from and written to
    /// XML whose root element is named after the structure's data type. Members holds the root
    /// StructureTunable under the definition's data type name.
    /// </summary>
    public partial class MetaFile : HierarchicalModelBase, IMetaFile
    {
        #region Constants
        public const String DEFAULT_XML_VERSION = "1.0";
        public const String DEFAULT_XML_ENCODING = "UTF-8";
        #endregion // Constants

        #region Properties
        [Description("Metadata IO file path."), Category("MetaFile")]
        public String Filename { get; private set; }

        [Category("MetaFile"), Description("StructureMember definition link.")]
        public Structure Definition { get; private set; }

        /// <summary>
        /// The root tunable, keyed by the definition's data type name.
        /// </summary>
        [Description("Data"), Category("Data")]
        public StructureTunable Members { get; private set; }

        /// <summary>
        /// The root tunable.
        /// </summary>
        [Browsable(false)]
        public StructureTunable Root
        {
            get
            {
                foreach (ITunable tunable in this.Members.Values)
                    return (tunable as StructureTunable);
                return (null);
            }
        }

        /// <summary>
        /// Every tunable in the file, depth-first: structure members, array elements, map entries
        /// and their values, and pointed-to structures.
        /// </summary>
        [Browsable(false)]
        public IEnumerable<ITunable> AllMembers
        {
            get
            {
                Stack<ITunable> stack = new Stack<ITunable>();
                List<ITunable> roots = new List<ITunable>(this.Members.Values);
                for (int i = roots.Count - 1; i >= 0; --i)
                    stack.Push(roots[i]);
                while (stack.Count > 0)
                {
                    ITunable tunable = stack.Pop();
                    yield return (tunable);

                    List<ITunable> children = new List<ITunable>();
                    if (tunable is StructureTunable)
                        children.AddRange((tunable as StructureTunable).Values);
                    else if (tunable is ITunableArray)
                        children.AddRange(tunable as ITunableArray);
                    else if (tunable is MapTunable)
                        children.AddRange((tunable as MapTunable).Items);
                    else if (tunable is MapItemTunable && null != (tunable as MapItemTunable).Value)
                        children.Add((tunable as MapItemTunable).Value);
                    else if (tunable is PointerTunable && (tunable as PointerTunable).Value is ITunable)
                        children.Add((tunable as PointerTunable).Value as ITunable);
                    for (int i = children.Count - 1; i >= 0; --i)
                    {
                        if (null != children[i])
                            stack.Push(children[i]);
                    }
                }
            }
        }

        public bool HasInternalFiles
        {
            get { return false; }
        }

        public IEnumerable<String> GetInternalFilenames
        {
            get { yield break; }
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor; a new file holding the definition's default values.
        /// </summary>
        public MetaFile(Structure definition)
            : base(null)
        {
            if (null == definition)
                throw new ArgumentNullException("definition");
            this.Definition = definition;
            this.Members = new StructureTunable(this);
            this.Members.Add(definition.DataType, new StructureTunable(new StructMember(definition, definition), this));
        }

        /// <summary>
        /// Constructor; read a file against the given definition.
        /// </summary>
        public MetaFile(String filename, Structure definition)
            : this(definition)
        {
            this.Deserialise(filename);
        }

        /// <summary>
        /// Constructor; read a file against the definition its root element names.
        /// </summary>
        public MetaFile(String filename, StructureDictionary structures)
            : this(filename, FindDefinition(filename, structures))
        {
        }

        /// <summary>
        /// Constructor; read a file of a branch against the definition its root element names.
        /// </summary>
        public MetaFile(String filename, StructureDictionary structures, IBranch branch)
            : this(filename, structures)
        {
        }
        #endregion // Constructor(s)

        #region Public Methods
        /// <summary>
        /// Read the file's data, replacing the current values.
        /// </summary>
        public void Deserialise(String filename)
        {
            using (XmlTextReader reader = new XmlTextReader(filename))
            {
                reader.MoveToContent();
                String dataType = Namespace.ConvertDataTypeToFriendlyName(reader.LocalName);
                if (dataType != this.Definition.DataType)
                {
                    Metadata.Log.Warning("Metadata file {0} holds {1}; it is read as {2}.",
                        filename, dataType, this.Definition.DataType);
                }

                StructMember member = new StructMember(this.Definition, this.Definition);
                ITunable root = new XmlTunableFactory().Create(this, member, reader);
                this.Members.Clear();
                this.Members.Add(this.Definition.DataType, root);
            }
            this.Filename = filename;
        }

        /// <summary>
        /// Write the data to a file.
        /// </summary>
        public void Serialise(String filename)
        {
            XmlDocument document;
            Serialise(out document);

            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.IndentChars = "\t";
            settings.Encoding = new UTF8Encoding(false);
            using (XmlWriter writer = XmlWriter.Create(filename, settings))
                document.Save(writer);
            this.Filename = filename;
        }

        /// <summary>
        /// Write the data to an XML document.
        /// </summary>
        public void Serialise(out XmlDocument document)
        {
            document = new XmlDocument();
            document.AppendChild(document.CreateXmlDeclaration(DEFAULT_XML_VERSION, DEFAULT_XML_ENCODING, null));
            document.AppendChild(this.Root.Serialise(document, true));
        }
        #endregion // Public Methods

        #region Private Methods
        /// <summary>
        /// The definition named by a file's root element.
        /// </summary>
        private static Structure FindDefinition(String filename, StructureDictionary structures)
        {
            String dataType;
            using (XmlTextReader reader = new XmlTextReader(filename))
            {
                reader.MoveToContent();
                dataType = Namespace.ConvertDataTypeToFriendlyName(reader.LocalName);
            }

            Structure definition;
            if (null == structures || !structures.TryGetValue(dataType, out definition))
                throw new ParserException(String.Format("Structure dictionary does not contain type {0}.", dataType));
            return (definition);
        }
        #endregion // Private Methods
    } // MetaFile

} // LORVIVIO.Metadata.Model namespace
