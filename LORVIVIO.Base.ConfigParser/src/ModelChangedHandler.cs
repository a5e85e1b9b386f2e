namespace LORVIVIO.Base.ConfigParser
{
    /// <summary>
    /// Content model changed event handler.
    /// </summary>
    /// <param name="model">The model that changed.</param>
    public delegate void ModelChangedHandler(ContentModel model);
}
