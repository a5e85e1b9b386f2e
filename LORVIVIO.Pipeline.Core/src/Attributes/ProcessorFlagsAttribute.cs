using System;

namespace LORVIVIO.Pipeline.Core.Attributes
{

    /// <summary>
    /// Processor behaviour flags of a processor class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class ProcessorFlagsAttribute : Attribute
    {
        /// <summary>
        /// Processor flags.
        /// </summary>
        public ProcessorFlags Flags { get; private set; }

        /// <summary>
        /// Constructor; default processor flags.
        /// </summary>
        public ProcessorFlagsAttribute()
            : this(ProcessorFlags.Default)
        {
        }

        public ProcessorFlagsAttribute(ProcessorFlags flags)
        {
            this.Flags = flags;
        }
    } // ProcessorFlagsAttribute class

} // LORVIVIO.Pipeline.Core.Attributes namespace
