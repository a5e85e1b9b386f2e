using System;
using System.Xml.Linq;

namespace LORVIVIO.Pipeline.Services.Platform.Manifest
{
    /// <summary>
    /// Binding of a map asset to its high-detail texture dictionary, as written to the asset
    /// bindings file and read back into the RPF manifest.
    /// </summary>
    public class HDTXDAssetBinding
    {
        #region Constants
        private static readonly String ELEM_TYPE = "assetType";
        private static readonly String ELEM_TARGET_ASSET = "targetAsset";
        private static readonly String ELEM_HDTXD = "HDTxd";
        #endregion // Constants

        #region Properties
        /// <summary>
        /// Binding type.
        /// </summary>
        public HDTXDBindingType BindingType { get; private set; }

        /// <summary>
        /// Name of the bound asset.
        /// </summary>
        public String TargetAsset { get; private set; }

        /// <summary>
        /// Name of the HD texture dictionary.
        /// </summary>
        public String HDTxd { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor.
        /// </summary>
        public HDTXDAssetBinding(HDTXDBindingType bindingType, String targetAsset, String hdTxd)
        {
            this.BindingType = bindingType;
            this.TargetAsset = targetAsset;
            this.HDTxd = hdTxd;
        }

        /// <summary>
        /// Constructor; from an element written by AsCHDTxdAssetBinding.
        /// </summary>
        public HDTXDAssetBinding(XElement xmlElem)
            : this((HDTXDBindingType)Enum.Parse(typeof(HDTXDBindingType), (String)xmlElem.Element(ELEM_TYPE)),
                (String)xmlElem.Element(ELEM_TARGET_ASSET), (String)xmlElem.Element(ELEM_HDTXD))
        {
        }
        #endregion // Constructor(s)

        #region Controller Methods
        /// <summary>
        /// Serialise to a CHDTxdAssetBinding element of the given name.
        /// </summary>
        public XElement AsCHDTxdAssetBinding(String name)
        {
            return (new XElement(name,
                new XElement(ELEM_TYPE, this.BindingType.ToString()),
                new XElement(ELEM_TARGET_ASSET, this.TargetAsset),
                new XElement(ELEM_HDTXD, this.HDTxd)));
        }
        #endregion // Controller Methods
    }

} // LORVIVIO.Pipeline.Services.Platform.Manifest namespace
