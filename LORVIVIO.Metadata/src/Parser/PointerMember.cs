using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using LORVIVIO.Metadata.Model;
using LORVIVIO.Metadata.Resources;

namespace LORVIVIO.Metadata.Parser
{
    /// <summary>
    /// Member holding a pointer to a structure.
    /// </summary>
    public class PointerMember : MemberBase
    {
        #region Enumerations
        /// <summary>
        /// Ownership policy of the pointer.
        /// </summary>
        public enum PointerPolicy
        {
            /// <summary>
            /// Owning pointer ("owner", or no policy given); the object is written inline.
            /// </summary>
            None,
            /// <summary>
            /// Owning pointer to exactly the declared type ("simple_owner").
            /// </summary>
            SimpleOwner,
            /// <summary>
            /// Reference to an object named elsewhere ("external_named").
            /// </summary>
            ExternalNamed,
            /// <summary>
            /// Reference to another object ("link").
            /// </summary>
            Link,
            /// <summary>
            /// Reference resolved on first use ("lazylink").
            /// </summary>
            LazyLink,
        }
        #endregion // Enumerations

        #region Member Data
        private String m_sObjectType;
        #endregion // Member Data

        #region Properties
        /// <summary>
        /// Pointer ownership policy.
        /// </summary>
        [Category("Pointer")]
        [Description("Pointer ownership policy.")]
        public PointerPolicy Policy { get; set; }

        /// <summary>
        /// Structure the pointer points to; resolved by post-processing.
        /// </summary>
        [Browsable(false)]
        public Structure ObjectType { get; private set; }

        /// <summary>
        /// Pointed-to data type name as written in the definition.
        /// </summary>
        [Category("Pointer")]
        [Description("Pointed-to type.")]
        public String ObjectTypeName
        {
            get { return (m_sObjectType); }
        }

        [Browsable(false)]
        public override String FriendlyTypeName
        {
            get { return (String.Format("Pointer to {0}", m_sObjectType)); }
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor, from XmlReader.
        /// </summary>
        public PointerMember(Structure parentStructure, XmlTextReader reader)
            : base(parentStructure, reader)
        {
            Reset();
            ParseMemberData(reader);
            String type = reader.GetAttribute("type");
            m_sObjectType = (null == type ? String.Empty : Namespace.ConvertDataTypeToFriendlyName(type));
            switch (reader.GetAttribute("policy"))
            {
                case "simple_owner":
                    Policy = PointerPolicy.SimpleOwner;
                    break;
                case "external_named":
                    Policy = PointerPolicy.ExternalNamed;
                    break;
                case "link":
                    Policy = PointerPolicy.Link;
                    break;
                case "lazylink":
                    Policy = PointerPolicy.LazyLink;
                    break;
                default:
                    Policy = PointerPolicy.None;
                    break;
            }
            MemberFactory.ReadToEndOfElement(reader);
        }
        #endregion // Constructor(s)

        #region Public Methods
        /// <summary>
        /// Whether the pointer refers to an object stored elsewhere (by name) rather than owning it.
        /// </summary>
        public bool IsReference()
        {
            return (PointerPolicy.ExternalNamed == Policy || PointerPolicy.Link == Policy ||
                PointerPolicy.LazyLink == Policy);
        }
        #endregion // Public Methods

        #region MemberBase Overrides
        protected override void PostprocessInternal(StructureDictionary defDict, ref Dictionary<int, Object> lookup)
        {
            if (String.IsNullOrEmpty(m_sObjectType))
                return;

            Object definition;
            if (lookup.TryGetValue(m_sObjectType.GetHashCode(), out definition) && definition is Structure)
                this.ObjectType = (definition as Structure);
            else if (null != this.Dictionary)
                this.Dictionary.AddError(String.Format(SR.StructUnresolvedRef, m_sObjectType, Filename, LineNumber));
        }
        #endregion // MemberBase Overrides
    } // PointerMember

} // LORVIVIO.Metadata.Parser namespace
