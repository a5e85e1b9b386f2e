namespace LORVIVIO.SceneXml
{
    /// <summary>
    /// Stores a file link for a material.
    /// </summary>
    public struct sRefdTexture
    {
        /// <summary>
        /// Name for the texture link.
        /// </summary>
        public string m_name;

        /// <summary>
        /// Reference number for the texture.
        /// </summary>
        public int m_refNum;

        /// <summary>
        /// Filename the material links to.
        /// </summary>
        public string m_filename;
    }

    /// <summary>
    /// Stores a Scene Xml object keyframe.
    /// </summary>
    public struct sKeyFrame
    {
        /// <summary>
        /// Frame time, compared by AnimationUtil against float global start and end frames.
        /// </summary>
        public int m_nTime;
        /// <summary>
        /// AnimationUtil treats 1 as the start state and 0 as the end state and ignores any other
        /// value.
        /// </summary>
        public int m_nState;
    }
} // LORVIVIO.SceneXml namespace
