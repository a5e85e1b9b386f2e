namespace LORVIVIO.SceneXml
{
    /// <summary>
    /// Stores a Scene Xml object link.
    /// </summary>
    public struct sSceneLinkChannel
    {
        /// <summary>
        /// Name of the link channel.
        /// </summary>
        public string Name;
        /// <summary>
        /// The parent object for this channel. As a struct field it defaults to null.
        /// </summary>
        public TargetObjectDef Parent;
        /// <summary>
        /// The child list defaults to null in a default-constructed struct and must be created
        /// before it is used.
        /// </summary>
        public System.Collections.Generic.List<TargetObjectDef> Children;
    }
} 
