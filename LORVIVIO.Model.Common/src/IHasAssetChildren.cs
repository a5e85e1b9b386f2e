using System;
using LORVIVIO.Base.Collections;

namespace LORVIVIO.Model.Common
{
    /// <summary>
    /// An asset that holds child assets.
    /// </summary>
    public interface IHasAssetChildren
    {
        /// <summary>
        /// Hierarchical asset children.
        /// </summary>
        ObservableCollection<IAsset> AssetChildren { get; }

        /// <summary>
        /// Whether a direct child has the given name.
        /// </summary>
        Boolean ContainsAsset(String name);
    } // IHasAssetChildren
} // LORVIVIO.Model.Common namespace
