/*
 * Adds a collection of child assets to a file-backed asset, making it a node in the same asset
 * tree that Find searches recursively. Find and ContainsAsset match on Name only; Filename plays
 * no part. The constructors write the backing field directly, while later assignments go through
 * the ref overload of SetPropertyValue.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using LORVIVIO.Base.Collections;
using LORVIVIO.Base.Editor.Command;
using LORVIVIO.Base.Security.Cryptography;

namespace LORVIVIO.Model.Common
{
    /// <summary>
    /// Asset container that is backed by a file; this primarily takes care 
    /// of the IModelProperty, IHasAssetChildren and IComparable interface requirements.
    /// </summary>
    public abstract class FileAssetContainerBase : FileAssetBase, IHasAssetChildren
    {
        #region Member data
        protected ObservableCollection<IAsset> m_assetChildren;
        #endregion // Member data

        #region Properties
        public ObservableCollection<IAsset> AssetChildren
        {
            get { return m_assetChildren; }
            set
            {
                // Unlike AssetContainerBase, this setter has no same-reference early return before
                // calling SetPropertyValue.
                SetPropertyValue(
                    ref this.m_assetChildren,
                    value, "AssetChildren");
            }
        }
        #endregion // Properties

        #region Constructors
        public FileAssetContainerBase()
            : base()
        {
            this.m_assetChildren = new ObservableCollection<IAsset>();
        }

        public FileAssetContainerBase(String name, String filename)
            : base(name, filename)
        {
            this.m_assetChildren = new ObservableCollection<IAsset>();
        }
        #endregion // Constructors

        #region Public Functions
        public Boolean ContainsAsset(String name)
        {
            foreach (IAsset asset in this.AssetChildren)
            {
                // Matches are culture-sensitive and case-sensitive and cover direct children only;
                // nested descendants are not searched.
                if (String.Compare(asset.Name, name) == 0)
                    return (true);
            }

            return (false);
        }

        public override List<IAsset> Find(Regex expression)
        {
            List<IAsset> output = new List<IAsset>();
            if (!String.IsNullOrEmpty(this.Name) && expression.IsMatch(this.Name))
            {
                output.Add(this);
            }

            // A null AssetChildren adds nothing, so the result holds at most this asset. Otherwise
            // each child's Find results follow in pre-order.
            if (this.AssetChildren != null)
            {
                foreach (IAsset asset in this.AssetChildren)
                {
                    output.AddRange(asset.Find(expression));
                }
            }
            return output;
        }
        #endregion // Public Functions
    } // FileAssetContainerBase

} // LORVIVIO.Model.Common namespace
