/*
 * Base type for Bugstar entities that hold a connection and a numeric id. Two objects are equal
 * when they have the same runtime type and the same id, and the id can be read from XML in two
 * ways. Each subclass supplies the REST Query used to fetch itself.
 */
using System;
using System.Xml;
using System.Xml.Linq;
using System.Runtime.Serialization;
using LORVIVIO.Base.Net;
using LORVIVIO.Base.Editor;

namespace LORVIVIO.Interop.Bugstar.Common
{
    /// <summary>
    /// Base Bugstar object.
    /// </summary>
    public abstract class BugstarObject : ModelBase, IBugstarObject
    {
        #region Properties
        public BugstarConnection Connection { get; protected set; }

        public uint Id { get; protected set; }
		#endregion // Properties
        #region Abstract Properties
        /// <summary>
        /// REST query for this object.
        /// </summary>
        public abstract IRestQuery Query { get; }
        #endregion // Abstract Properties

        #region Constructor(s)
        public BugstarObject(BugstarConnection connection)
        {
            this.Connection = connection;
        }
        #endregion // Constructor(s)

        #region IEquatable<IBugstarObject> Methods
        /// <summary>
        /// Two objects are equal when they are of the same type and carry the same id.
        /// </summary>
        public virtual bool Equals(IBugstarObject other)
        {
            // GetType compares exact runtime types, so an instance of a derived type never equals
            // a base-typed instance that has the same id.
            return (null != other && other.GetType() == this.GetType() && other.Id == this.Id);
        }
        #endregion // IEquatable<IBugstarObject> Methods

        #region Deserialisation Methods
		public virtual void Deserialise(XmlNode node)
        {
            XmlNode xmlIdNode = node.SelectSingleNode("id");
            if (null == xmlIdNode)
                throw new SerializationException("Id attribute missing for bugstar object.");

            // Unlike the XElement path below, this throws when the id node is missing or its text
            // is not a valid UInt32.
            Id = UInt32.Parse(xmlIdNode.InnerText);
        }
        #endregion // Deserialisation Methods

        #region Serialisation Methods
		protected virtual void Deserialise(XElement xmlObjectElem)
		{
			XElement xmlIdElem = xmlObjectElem.Element("id");
			if (null != xmlIdElem)
            {
				UInt32 value = 0;
				// A missing or unparsable id element leaves Id unchanged instead of throwing.
				if(UInt32.TryParse(xmlIdElem.Value, out value))
				{
					this.Id = value;
				}
            }
		}
        #endregion // Serialisation Methods
    }

} // LORVIVIO.Interop.Bugstar.Common
