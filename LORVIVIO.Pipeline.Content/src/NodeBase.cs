using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Pipeline.Core;

namespace LORVIVIO.Pipeline.Content
{
    /// <summary>
    /// Base class for a content tree node.
    /// </summary>
    public abstract class NodeBase : IContentNode
    {
        #region Constructor
        /// <summary>
        /// Base constructor for a content tree node.
        /// </summary>
        internal NodeBase(IContentTree owner, Guid id, String name)
        {
            this.Owner = owner;
            this.ID = id;
            this.Name = name;
            this.Parameters = new Dictionary<String, Object>();
        }
        #endregion // Constructor

        #region Overriden object.Equals Method
        /// <summary>
        /// Override equals routine checks name of two content nodes.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // Equality is based on Name and Owner only, so nodes with different IDs can still be
            // equal. GetHashCode is not overridden to match, so hash-based collections may not
            // treat equal nodes as one key.
            NodeBase other = (obj as NodeBase);
            if (null == other) return false;
            return (this.Name == other.Name && this.Owner == other.Owner);
        }
        #endregion // Overriden object.Equals Method

        #region IHasParameters Interface Methods
        /// <summary>
        /// Query whether a named parameter is defined for this node.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool HasParameter(String name)
        {
            return (this.Parameters.ContainsKey(name));
        }

        /// <summary>
        /// Set a named parameter value on this node (note: this object must be
        /// serializable with XmlSerializer).
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public void SetParameter(String name, Object value)
        {
            this.SetParameter<Object>(name, value);
        }

        /// <summary>
        /// Set a named parameter value on this node.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public void SetParameter<T>(String name, T value)
        {
            // Setting a name again overwrites the old value, so the last write wins.
            if (this.Parameters.ContainsKey(name))
                this.Parameters[name] = value;
            else
                this.Parameters.Add(name, value);
        }

        /// <summary>
        /// Get a named parameter value from this node (note: this object must be
        /// serializable with XmlSerializer).
        /// </summary>
        /// <param name="name"></param>
        /// <param name="defaultValue"></param>
        public Object GetParameter(String name, Object defaultValue)
        {
            return this.GetParameter<Object>(name, defaultValue);
        }

        /// <summary>
        /// Get a named parameter value from this node.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="defaultValue"></param>
        public T GetParameter<T>(String name, T defaultValue)
        {
            Object outputObject;
            if (this.Parameters.TryGetValue(name, out outputObject))
            {
                // The cast throws InvalidCastException when the stored value is not a T. The
                // default value is only returned when the key is missing.
                return (T)outputObject;
            }
            else
            {
                return (defaultValue);
            }
        }
        #endregion // IHasParameters Interface Methods

        #region IContentNode Interface Properties
        /// <summary>
        /// Node name.
        /// </summary>
        public String Name { get; protected set; }

        /// <summary>
        /// IContentTree this node is part of.
        /// </summary>
        public IContentTree Owner { get; private set; }

        /// <summary>
        /// Node unique identifier.
        /// </summary>
        public Guid ID { get; protected set; }

        /// <summary>
        /// Node parameters.
        /// </summary>
        public IDictionary<String, Object> Parameters { get; private set; }
        #endregion // IContentNode Interface Properties
        /// <summary>
        /// Copies the set of values stored in the content nodes parameters collection
        /// to this instance
        /// </summary>
        /// <param name="fromNode"></param>
        public void CopyParametersFrom(IContentNode fromNode)
        {
            if (Parameters == null)
            {
                // Parameters is always set by the constructor, so this branch only guards against
                // a null dictionary.
                Parameters = new Dictionary<String, Object>();
            }
            // A node asked to copy its own parameters (a tree hands back the node it already holds for a path) has them.
            if (ReferenceEquals(fromNode, this))
                return;
            foreach (KeyValuePair<String, Object> kvp in fromNode.Parameters)
            {
                // Values are copied by reference and overwrite existing keys. Keys that exist only
                // on this node are left in place.
                SetParameter(kvp.Key, kvp.Value);
            }
        }
    }

} // LORVIVIO.Pipeline.Content namespace
