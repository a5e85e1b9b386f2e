/*
 * Holds a colour's red, green and blue as unsigned 64-bit values, wide enough for the quantiser to
 * sum many colours in one node.
 */
using System;

namespace LORVIVIO.Pipeline.BoundsProcessor.BVHBuilder
{
    internal class ColourRGB
    {
        /// <summary>
        /// Zero components are the starting sums for new leaves and reduced nodes.
        /// </summary>
        internal ColourRGB()
        {
            Red = 0;
            Green = 0;
            Blue = 0;
        }

        internal ColourRGB(Int32 red, Int32 green, Int32 blue)
        {
            Red = (ulong)red;
            Green = (ulong)green;
            Blue = (ulong)blue;
        }

        internal ulong Red
        {
            get;
            set;
        }
        
        internal ulong Green
        {
            get;
            set;
        }

        internal ulong Blue
        {
            get;
            set;
        }
    }
}
