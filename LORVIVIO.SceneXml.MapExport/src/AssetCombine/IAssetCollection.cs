using System.Collections.Generic;
using System.Xml;
using LORVIVIO.SceneXml.MapExport.Util;

namespace LORVIVIO.SceneXml.MapExport.AssetCombine
{
    /// <summary>
    /// Represents an asset collection node; used for aggregating asset
    /// outputs together in a hierarchy which can be output to the 
    /// asset combine processor's XML file format.
    /// </summary>
    public interface IAssetCollection
    {
        /// <summary>
        /// Gets the name of this collection.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the cache directory where directory inputs are copied to before being asset 
        /// combined into their final output location; it is empty for collections other 
        /// than directories
        /// </summary>
        string CacheDir { get; }

        /// <summary>
        /// Gets the asset outputs that exist in this collection.
        /// </summary>
        AssetOutput[] Contents { get; }

        /// <summary>
        /// Adds the asset output for this collection.
        /// </summary>
        /// <param name="output"></param>
        void AddContent(AssetOutput output);

        /// <summary>
        /// Adds the asset outputs for this collection.
        /// </summary>
        void AddContentRange(IEnumerable<AssetOutput> outputs);

        /// <summary>
        /// Serialises the asset collections content to an xml element.
        /// </summary>
        XmlElement ToXml(XmlDocument xmlDoc, bool projectIsDLC);
    }
}
