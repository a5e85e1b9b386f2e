/*
 * Extends AssetBase into a node of an asset tree by holding an observable collection of child
 * assets. Find walks that tree recursively, so a search from any container reaches all of its
 * descendants. ContainsAsset checks only the direct children, by name. Both constructors install
 * an empty collection through the AssetChildren setter.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using LORVIVIO.Base.Collections;
using LORVIVIO.Base.Editor.Command;

namespace LORVIVIO.Model.Common
{
    /// <summary>
    /// Asset container.
    /// </summary>
    public abstract class AssetContainerBase : AssetBase, IHasAssetChildren
    {
        #region Member Data
        private ObservableCollection<IAsset> m_assetChildren;
        #endregion // Member Data

        #region Properties
        /// <summary>
        /// Hierarchical asset children.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public ObservableCollection<IAsset> AssetChildren
        {
            get { return this.m_assetChildren; }
            set
            {
                // Assigning the same collection instance does nothing, so no change goes through
                // SetPropertyValue.
                if (this.m_assetChildren == value)
                    return;

                SetPropertyValue(value, () => this.AssetChildren,
                    new PropertySetDelegate(delegate(Object newValue) { m_assetChildren = (ObservableCollection<IAsset>)newValue; })
                    );
            }
        }
        #endregion // Properties

        #region Constructor(s)
        public AssetContainerBase()
        {
            this.AssetChildren = new ObservableCollection<IAsset>();
        }

        public AssetContainerBase(String name)
            : base(name)
        {
            this.AssetChildren = new ObservableCollection<IAsset>();
        }
        #endregion // Constructor(s)

        #region Public Functions
        public Boolean ContainsAsset(String name)
        {
            foreach (IAsset asset in this.AssetChildren)
            {
                // String.Compare with no options is culture-sensitive and case-sensitive. The
                // first child with an equal name returns true, and an empty collection returns
                // false.
                if (String.Compare(asset.Name, name) == 0)
                    return (true);
            }

            return (false);
        }
        #endregion // Public Functions

        #region AssetBase Overrides
        public override List<IAsset> Find(Regex expression)
        {
            List<IAsset> output = new List<IAsset>();
            if (!String.IsNullOrEmpty(this.Name) && expression.IsMatch(this.Name))
            {
                output.Add(this);
            }

            if (this.AssetChildren != null)
            {
                // Traversal is pre-order: this container comes first, then each child's results in
                // child order. Because Find is virtual, a child container adds its own
                // descendants; for example, container "A" holding "AB", searched with ^A, yields
                // [A, AB].
                foreach (IAsset asset in this.AssetChildren)
                {
                    output.AddRange(asset.Find(expression));
                }
            }
            return output;
        }
        #endregion // AssetBase Overrides
    } // AssetContainerBase
} // LORVIVIO.Model.Common namespace
