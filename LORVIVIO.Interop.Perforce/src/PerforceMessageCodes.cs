using System;

namespace LORVIVIO.Interop.Perforce
{
    /// <summary>
    /// P4 core message codes.  See: 
    /// <see cref="http://www.perforce.com/perforce/r14.2/manuals/cmdref/messages.html"/>
    /// </summary>
    internal static class PerforceMessageCodes
    {
        /// <summary>
        /// Private constant holding the prefix text for this layer's message codes; nothing outside
        /// the class can read it.
        /// </summary>
        private const String Prefix = "P4INT";
    } // PerforcMessageCodes
} // LORVIVIO.Interop.Perforce namespace
