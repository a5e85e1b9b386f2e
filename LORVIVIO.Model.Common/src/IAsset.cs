using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace LORVIVIO.Model.Common
{
    /// <summary>
    /// A named game asset; assets are ordered by name and can be searched by a regular expression.
    /// </summary>
    public interface IAsset : IComparable<IAsset>, IComparable
    {
        #region Properties
        /// <summary>
        /// Asset name.
        /// </summary>
        String Name { get; }

        /// <summary>
        /// Hash of the asset name.
        /// </summary>
        UInt32 Hash { get; }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Returns this asset and any descendants whose name matches the expression.
        /// </summary>
        List<IAsset> Find(Regex expression);
        #endregion // Methods
    } // IAsset
} // LORVIVIO.Model.Common namespace
