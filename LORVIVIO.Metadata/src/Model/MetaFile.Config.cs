using System;
using System.IO;
using System.Xml;
using LORVIVIO.Configuration;
using LORVIVIO.Metadata.Data;
using LORVIVIO.Metadata.Parser;

namespace LORVIVIO.Metadata.Model
{
    /// <summary>
    /// MetaFile constructors that take the tools configuration, and reading from a stream.
    /// </summary>
    public partial class MetaFile
    {
        #region Constructor(s)
        /// <summary>
        /// Constructor; read a file against the given definition.
        /// </summary>
        public MetaFile(String filename, Structure definition, IConfig config)
            : this(filename, definition)
        {
        }

        /// <summary>
        /// Constructor; read a stream against the given definition.
        /// </summary>
        public MetaFile(Stream stream, Structure definition, IConfig config)
            : this(definition)
        {
            this.Deserialise(stream);
        }
        #endregion // Constructor(s)

        #region Public Methods
        /// <summary>
        /// Read the stream's data, replacing the current values. Filename stays unchanged.
        /// </summary>
        public void Deserialise(Stream stream)
        {
            using (XmlTextReader reader = new XmlTextReader(stream))
            {
                reader.MoveToContent();
                StructMember member = new StructMember(this.Definition, this.Definition);
                ITunable root = new XmlTunableFactory().Create(this, member, reader);
                this.Members.Clear();
                this.Members.Add(this.Definition.DataType, root);
            }
        }
        #endregion // Public Methods
    } // MetaFile

} // LORVIVIO.Metadata.Model namespace
