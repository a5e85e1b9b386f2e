using System;
using System.Collections.Generic;
using LORVIVIO.Pipeline.Core;

namespace LORVIVIO.Pipeline.Content
{

    /// <summary>
    /// Collects the inputs, outputs and parameters of a process and makes it in its
    /// content tree.
    /// </summary>
    public class ProcessBuilder : IProcessBuilder
    {
        #region Properties
        public String ProcessorClassName { get; private set; }

        public IContentTree Owner { get; private set; }

        /// <summary>
        /// Processor collection the class name is checked against (may be null).
        /// </summary>
        public IProcessorCollection Processors { get; private set; }

        public List<IContentNode> Inputs { get; private set; }

        public List<IContentNode> Outputs { get; private set; }

        public List<IContentNode> AdditionalDependentContent { get; private set; }

        public IDictionary<String, Object> Parameters { get; private set; }

        /// <summary>
        /// Whether the process may build on a remote agent.
        /// </summary>
        public AllowRemoteType AllowRemote { get; set; }

        /// <summary>
        /// When the process rebuilds.
        /// </summary>
        public RebuildType Rebuild { get; set; }

        ICollection<IContentNode> IProcessBuilder.Inputs { get { return (this.Inputs); } }
        ICollection<IContentNode> IProcessBuilder.Outputs { get { return (this.Outputs); } }
        ICollection<IContentNode> IProcessBuilder.AdditionalDependentContent { get { return (this.AdditionalDependentContent); } }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Builder for a process of the given processor.
        /// </summary>
        public ProcessBuilder(IProcessor processor, IContentTree owner)
            : this(processor.Name, null, owner)
        {
        }

        /// <summary>
        /// Builder for a process like the given one: same processor, content tree, nodes,
        /// parameters and build settings.
        /// </summary>
        public ProcessBuilder(IProcess process)
            : this(process.ProcessorClassName, null, process.Owner)
        {
            this.Inputs.AddRange(process.Inputs);
            this.Outputs.AddRange(process.Outputs);
            this.AdditionalDependentContent.AddRange(process.AdditionalDependentContent);
            foreach (KeyValuePair<String, Object> kvp in process.Parameters)
                this.Parameters[kvp.Key] = kvp.Value;
            this.AllowRemote = process.AllowRemote;
            this.Rebuild = process.Rebuild;
        }

        /// <summary>
        /// Builder for a process of the given processor class name.
        /// </summary>
        public ProcessBuilder(String processorClassName, IContentTree owner)
            : this(processorClassName, null, owner)
        {
        }

        /// <summary>
        /// Builder for a process of the given processor class name, which must be in the
        /// processor collection.
        /// </summary>
        public ProcessBuilder(String processorClassName, IProcessorCollection processors, IContentTree owner)
        {
            if (String.IsNullOrWhiteSpace(processorClassName))
                throw (new ArgumentNullException("processorClassName"));
            if (null == owner)
                throw (new ArgumentNullException("owner"));
            this.ProcessorClassName = processorClassName;
            this.Processors = processors;
            this.Owner = owner;
            this.Inputs = new List<IContentNode>();
            this.Outputs = new List<IContentNode>();
            this.AdditionalDependentContent = new List<IContentNode>();
            this.Parameters = new Dictionary<String, Object>();
            this.AllowRemote = AllowRemoteType.True;
            this.Rebuild = RebuildType.IfModified;
        }
        #endregion // Constructor(s)

        #region Methods
        /// <summary>
        /// Make the process in the content tree, with the builder's parameters; null (and
        /// an error logged by the tree) when the processor collection has no such processor.
        /// </summary>
        public IProcess ToProcess()
        {
            IProcess process;
            if (null != this.Processors)
                process = this.Owner.CreateProcess(this.ProcessorClassName, this.Processors,
                    this.Inputs, this.Outputs, this.AdditionalDependentContent, this.AllowRemote, this.Rebuild);
            else
                process = this.Owner.CreateProcess(this.ProcessorClassName,
                    this.Inputs, this.Outputs, this.AdditionalDependentContent, this.AllowRemote, this.Rebuild);

            if (null != process)
            {
                foreach (KeyValuePair<String, Object> kvp in this.Parameters)
                    process.SetParameter(kvp.Key, kvp.Value);
            }
            return (process);
        }
        #endregion // Methods

        #region IHasParameters Interface Methods
        public bool HasParameter(String name)
        {
            return (this.Parameters.ContainsKey(name));
        }

        public void SetParameter<T>(String name, T value)
        {
            this.Parameters[name] = value;
        }

        public void SetParameter(String name, Object value)
        {
            this.SetParameter<Object>(name, value);
        }

        public T GetParameter<T>(String name, T defaultValue)
        {
            Object value;
            if (this.Parameters.TryGetValue(name, out value))
                return ((T)value);
            return (defaultValue);
        }

        public Object GetParameter(String name, Object defaultValue)
        {
            return (this.GetParameter<Object>(name, defaultValue));
        }
        #endregion // IHasParameters Interface Methods
    } // ProcessBuilder class

} // LORVIVIO.Pipeline.Content namespace
