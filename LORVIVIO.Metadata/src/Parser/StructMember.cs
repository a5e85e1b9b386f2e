/*
 * Describes a definition member whose value is another structure, named by a type that becomes a
 * Structure only after all definitions are read. The XML constructor stores the type attribute in
 * friendly form and leaves Definition null. PostprocessInternal later looks that name up and
 * either fills Definition or records an unresolved-reference error. TypeName and FriendlyTypeName
 * read the resolved definition when there is one and the stored name otherwise. CanBeInstanced
 * refuses a member that is still unresolved.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using LORVIVIO.Metadata.Model;
using LORVIVIO.Metadata.Resources;

namespace LORVIVIO.Metadata.Parser
{
    /// <summary>
    /// Member holding an embedded structure.
    /// </summary>
    public class StructMember : MemberBase
    {
        #region Member Data
        /// <summary>
        /// Structure data type name as written in the definition.
        /// </summary>
        internal String m_sStructureType;
        #endregion // Member Data

        #region Properties
        /// <summary>
        /// Structure definition; resolved by post-processing.
        /// </summary>
        [Browsable(false)]
        public Structure Definition { get; private set; }

        /// <summary>
        /// Structure type name in serialisation form, e.g. "rage__Foo".
        /// </summary>
        [Category("Struct")]
        [Description("Structure type.")]
        public String TypeName
        {
            get
            {
                // The resolved definition wins over the name as written. The result is turned into
                // serialisation form, just as the type attribute was turned into friendly form
                // when it was read.
                String type = (null != Definition ? Definition.DataType : m_sStructureType);
                return (null == type ? String.Empty : Namespace.ConvertDataTypeToSerialisationName(type));
            }
        }

        [Browsable(false)]
        public override String FriendlyTypeName
        {
            get { return (null != Definition ? Definition.DataType : m_sStructureType); }
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor; a member for the given structure definition (e.g. a file's root).
        /// </summary>
        public StructMember(Structure definition, Structure parentStructure)
            : base(parentStructure)
        {
            // Reset runs before the assignments, so whatever it sets cannot overwrite them.
            Reset();
            this.Definition = definition;
            this.m_sStructureType = (null == definition ? String.Empty : definition.DataType);
            this.IsSubMember = true;
        }

        /// <summary>
        /// Constructor, from XmlReader.
        /// </summary>
        public StructMember(Structure parentStructure, XmlTextReader reader)
            : base(parentStructure, reader)
        {
            Reset();
            ParseMemberData(reader);
            String type = reader.GetAttribute("type");
            // A missing type attribute leaves an empty name. PostprocessInternal then skips
            // resolution, and CanBeInstanced later fails and logs the member.
            this.m_sStructureType = (null == type ? String.Empty : Namespace.ConvertDataTypeToFriendlyName(type));
            MemberFactory.ReadToEndOfElement(reader);
        }
        #endregion // Constructor(s)

        #region MemberBase Overrides
        protected override void PostprocessInternal(StructureDictionary defDict, ref Dictionary<int, Object> lookup)
        {
            // Nothing to do if the member was built with a definition or has no type name, so a
            // resolved member is never looked up again.
            if (null != this.Definition || String.IsNullOrEmpty(m_sStructureType))
                return;

            Object definition;
            // The lookup is keyed by the hash of the friendly type name and may hold other kinds
            // of object, so the entry must also be a Structure. With no error dictionary the
            // failure is silent here and only shows when CanBeInstanced runs.
            if (lookup.TryGetValue(m_sStructureType.GetHashCode(), out definition) && definition is Structure)
                this.Definition = (definition as Structure);
            else if (null != this.Dictionary)
                this.Dictionary.AddError(String.Format(SR.StructUnresolvedRef, m_sStructureType, Filename, LineNumber));
        }

        public override bool CanBeInstanced()
        {
            // Starts from the base result and can only turn it to false. An unresolved type is
            // logged with file, line and position every time this is called.
            bool canBeInstanced = base.CanBeInstanced();
            if (null == this.Definition)
            {
                Metadata.Log.Error("Unable to instance a struct member whose type '{0}' is unresolved.\nLocation: {1} Line {2} Position {3}", m_sStructureType, Filename, LineNumber, LinePosition);
                canBeInstanced = false;
            }
            return (canBeInstanced);
        }
        #endregion // MemberBase Overrides
    } // StructMember

} // LORVIVIO.Metadata.Parser namespace
