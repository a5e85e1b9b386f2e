using System;

namespace LORVIVIO.Platform.Attributes
{
    [AttributeUsage(AttributeTargets.Field)]
    public class PlatformGenerationAndFeaturesAttribute : Attribute
    {
        /// <summary>
        /// Constructor, defined in attribute syntax.
        /// </summary>
        /// <param name="generation"></param>
        /// <param name="features"></param>
        public PlatformGenerationAndFeaturesAttribute(PlatformGeneration generation, PlatformFeatures features)
        {
            // Both values are stored together, so generation and features always come from the
            // same attribute.
            this.HardwareGeneration = generation;
            // The features value is kept exactly as supplied.
            this.HardwareFeatures = features;
        }

        /// <summary>
        /// Platform generation.
        /// </summary>
        public PlatformGeneration HardwareGeneration { get; private set; }

        /// <summary>
        /// Platform features.
        /// </summary>
        public PlatformFeatures HardwareFeatures { get; private set; }
    } // PlatformGenerationAndFeaturesAttribute
} // LORVIVIO.Platform.Attributes
