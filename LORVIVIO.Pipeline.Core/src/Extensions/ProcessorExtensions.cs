using System;
using LORVIVIO.Pipeline.Core.Attributes;

namespace LORVIVIO.Pipeline.Core.Extensions
{

    /// <summary>
    /// IProcessor extension methods.
    /// </summary>
    public static class ProcessorExtensions
    {
        /// <summary>
        /// Processor flags from the processor class's ProcessorFlagsAttribute;
        /// ProcessorFlags.Default for a class without one.
        /// </summary>
        public static ProcessorFlags GetFlags(this IProcessor processor)
        {
            ProcessorFlagsAttribute attr = (ProcessorFlagsAttribute)Attribute.GetCustomAttribute(
                processor.GetType(), typeof(ProcessorFlagsAttribute), true);
            return (null == attr ? ProcessorFlags.Default : attr.Flags);
        }
    } // ProcessorExtensions class

} // LORVIVIO.Pipeline.Core.Extensions namespace
