namespace LORVIVIO.Pipeline.Services.Platform.Manifest
{
    /// <summary>
    /// How a map asset is bound to its high-detail texture dictionary.
    /// </summary>
    public enum HDTXDBindingType
    {
        /// <summary>Texture dictionary bound to its HD dictionary.</summary>
        HTD,
        /// <summary>Texture dictionary (network) bound to its HD dictionary.</summary>
        HTN,
        /// <summary>Asset paired with its HD dictionary.</summary>
        Paired,
        /// <summary>Drawable's own texture dictionary bound to its HD dictionary.</summary>
        dTxD,
    }

} // LORVIVIO.Pipeline.Services.Platform.Manifest namespace
