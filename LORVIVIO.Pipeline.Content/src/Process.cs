using System;
using System.Collections.Generic;
using System.Diagnostics;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Platform;

namespace LORVIVIO.Pipeline.Content
{
    /// <summary>
    /// Process Content Node.
    /// </summary>
    public sealed class Process : 
        IProcess,
        ICloneable
    {
        #region Properties & Member Data
        /// <summary>
        /// Name of process processor class.
        /// </summary>
        public String ProcessorClassName { get; private set; }

        /// <summary>
        /// Content tree that owns this process.
        /// </summary>
        public IContentTree Owner { get; private set; }

        /// <summary>
        /// Input nodes collection.
        /// </summary>
        public IEnumerable<IContentNode> Inputs
        {
            get { return (m_Inputs); }
        }

        private ISet<IContentNode> m_Inputs;

        /// <summary>
        /// Output nodes collection.
        /// </summary>
        public IEnumerable<IContentNode> Outputs
        {
            get { return (m_Outputs); }
        }

        private ISet<IContentNode> m_Outputs;

        /// <summary>
        /// Additional dependent content nodes collection.
        /// </summary>
        public IEnumerable<IContentNode> AdditionalDependentContent
        {
            get { return (m_AdditionalDependentContent); }
        }

        private ISet<IContentNode> m_AdditionalDependentContent;

        /// <summary>
        /// Process state.
        /// </summary>
        public ProcessState State { get; set; }

        /// <summary>
        /// Rebuild type for this process.
        /// </summary>
        public RebuildType Rebuild { get; set; }

        /// <summary>
        /// Remote type allowed for this process.
        /// </summary>
        public AllowRemoteType AllowRemote { get; private set; }

        /// <summary>
        /// Process parameters.
        /// </summary>
        [Obsolete("Use GetParameter/SetParameter IHasParameters interface methods instead.")]
        public IDictionary<String, Object> Parameters { get; private set; }
        #endregion // Properties & Member Data

        #region Constructor(s)
        /// <summary>
        /// Constructor; not for external use.
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="processorClassName"></param>
        /// <param name="inputs"></param>
        /// <param name="outputs"></param>
        internal Process(IContentTree owner, String processorClassName, 
            IEnumerable<IContentNode> inputs, IEnumerable<IContentNode> outputs)
            : this(owner, processorClassName, inputs, outputs, 
                AllowRemoteType.True, RebuildType.IfModified, null, null)
        {
        }

        /// <summary>
        /// Constructor; not for external use.
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="processorClassName"></param>
        /// <param name="inputs"></param>
        /// <param name="outputs"></param>
        /// <param name="allowRemote"></param>
        /// <param name="rebuild"></param>
        internal Process(IContentTree owner, String processorClassName,
            IEnumerable<IContentNode> inputs, IEnumerable<IContentNode> outputs,
                AllowRemoteType allowRemote, RebuildType rebuild)
            : this(owner, processorClassName, inputs, outputs, allowRemote, 
                rebuild, null, null)
        {
        }

        /// <summary>
        /// Constructor; not for external use.
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="processorClassName"></param>
        /// <param name="inputs"></param>
        /// <param name="outputs"></param>
        internal Process(IContentTree owner, String processorClassName,
            IEnumerable<IContentNode> inputs, IEnumerable<IContentNode> outputs,
            AllowRemoteType allowRemote, RebuildType rebuild, 
            IEnumerable<KeyValuePair<String, Object>> parameters, IEnumerable<IContentNode> additionalDependentContent)
        {
            // A null or whitespace processor name is rejected before any state is set.
            if (String.IsNullOrWhiteSpace(processorClassName))
                throw (new ArgumentNullException("processorClassName"));

            bool forceBuild = false;
            // A single output node carrying Force_Create_If_Empty is enough to force the whole
            // process. The value of that parameter is ignored; only the key matters.
            foreach (IContentNode outputNode in outputs)
            {
                foreach (KeyValuePair<String, Object> nodeParameter in outputNode.Parameters)
                {
                    if (nodeParameter.Key == Constants.Force_Create_If_Empty)
                    {
                        forceBuild = true;
                    }
                }
            }
            
            this.State = ProcessState.Initialised;
            this.Owner = owner;
            this.ProcessorClassName = processorClassName;
            this.AllowRemote = allowRemote;
            this.Rebuild = rebuild;
            // Inputs and outputs are copied into sets, so duplicates collapse according to each
            // node's Equals and GetHashCode, and later changes to the caller's sequences are not
            // seen.
            this.m_Inputs = new HashSet<IContentNode>(inputs);
            this.m_Outputs = new HashSet<IContentNode>(outputs);

            // Passed-in parameters are copied, so a clone does not share its dictionary with the
            // original. A duplicate key in the incoming pairs throws.
            this.Parameters = new Dictionary<String, Object>();
            if (parameters != null)
                foreach (KeyValuePair<String, Object> kvp in parameters)
                    this.Parameters.Add(kvp.Key, kvp.Value);

            // If the content nodes require that we always build we need to make sure 
            // we add that type of parameter key to the process if it hasn't already been added
            if (forceBuild)
            {
                // An existing value for this key from the incoming parameters is overwritten, so
                // cloning a forced process keeps the key once.
                this.Parameters[Constants.Force_Create_If_Empty] = true;
            }

            if (additionalDependentContent != null)
                this.m_AdditionalDependentContent = 
                    new HashSet<IContentNode>(additionalDependentContent);
            else
                this.m_AdditionalDependentContent = new HashSet<IContentNode>();
        }
        #endregion // Constructor(s)

        #region Object Overridden Methods
        /// <summary>
        /// Object.Clone() method implementation.
        /// </summary>
        /// <returns></returns>
        Object ICloneable.Clone()
        {
            return (Clone());
        }

        /// <summary>
        /// Clone Process object.
        /// </summary>
        /// <returns></returns>
        public Process Clone()
        {
            // The clone shares the same content node instances and owner; only the collections and
            // parameter dictionary are new. State is reset to Initialised rather than copied.
            return (new Process(this.Owner, this.ProcessorClassName,
                this.Inputs, this.Outputs, this.AllowRemote, this.Rebuild, 
                this.Parameters, this.AdditionalDependentContent));
        }
        #endregion // Object Overridden Methods

        #region IHasParameters Interface Methods
        /// <summary>
        /// Determines whether a parameter has been set.
        /// </summary>
        /// <param name="name">Parameter name.</param>
        /// <returns>True iff the named parameter deinfed False otherwise.</returns>
        public bool HasParameter(String name)
        {
            return (this.Parameters.ContainsKey(name));
        }

        /// <summary>
        /// Sets the value of a parameter.
        /// </summary>
        /// <typeparam name="T">Parameter type.</typeparam>
        /// <param name="name">Parameter name.</param>
        /// <param name="value">Parameter value.</param>
        public void SetParameter<T>(String name, T value)
        {
            // Unlike the constructor, setting a parameter overwrites an existing value instead of
            // throwing.
            if (this.Parameters.ContainsKey(name))
                this.Parameters[name] = value;
            else
                this.Parameters.Add(name, value);
        }

        /// <summary>
        /// Sets the value of a parameter.
        /// </summary>
        /// <param name="name">Parameter name.</param>
        /// <param name="value">Parameter value.</param>
        public void SetParameter(String name, Object value)
        {
            SetParameter<Object>(name, value);
        }

        /// <summary>
        /// Gets the value of a parameter.
        /// </summary>
        /// <typeparam name="T">Type to return.</typeparam>
        /// <param name="name">Parameter name.</param>
        /// <param name="defaultValue">Default value to return if name not defined.</param>
        /// <returns>Value for parameter name, or defaultValue if not defined.</returns>
        public T GetParameter<T>(String name, T defaultValue)
        {
            Object value;
            // A stored value of the wrong type throws InvalidCastException instead of falling back
            // to the default. A stored null returns null or the type's default value for value
            // types only if T allows null.
            if (this.Parameters.TryGetValue(name, out value))
                return ((T)value);
            else
                return (defaultValue);
        }

        /// <summary>
        /// Gets the value of a parameter.
        /// </summary>
        /// <param name="name">Parameter name.</param>
        /// <param name="defaultValue">Default value (if name not defined).</param>
        /// <returns>Value for parameter name, or defaultValue if not defined.</returns>
        public Object GetParameter(String name, Object defaultValue)
        {
            return (GetParameter<Object>(name, defaultValue));
        }
        #endregion // IHasParameters Interface Methods
    } // Process class
} // LORVIVIO.Pipeline.Content namespace
