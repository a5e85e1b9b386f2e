using System;

namespace LORVIVIO.Base.Metadata.Attributes
{
    /// <summary>
    /// Place on a facet to generate the enum out of the DCC content tool.
    /// </summary>
    public class AssetReferenceAttribute : Attribute
    {
        /// <summary>
        /// Holds the params array as passed; with no arguments it is an empty array.
        /// </summary>
        public int[] AssetTypes { get; private set; }

        /// <summary>
        /// An asset reference attribute, with a one or more corresponding asset types.
        /// </summary>
        /// <param name="assetTypes"></param>
        public AssetReferenceAttribute(params int[] assetTypes)
        {
            this.AssetTypes = assetTypes;
        }
    }
}
