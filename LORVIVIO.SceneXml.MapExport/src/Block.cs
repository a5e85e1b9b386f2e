using System;

namespace LORVIVIO.SceneXml.MapExport
{
    /// <summary>
    /// Block flags written to the IMAP block description.
    /// </summary>
    [Flags]
    public enum BlockFlags
    {
        None = 0,
    }

    /// <summary>
    /// Block description of an exported scene: who exported it and when.
    /// </summary>
    public class Block
    {
        #region Properties
        /// <summary>
        /// Scene the block describes.
        /// </summary>
        public Scene Scene { get; private set; }

        /// <summary>
        /// Block owner: the block object's owner attribute, else the exporting user.
        /// </summary>
        public String Owner { get; private set; }

        /// <summary>
        /// Block flags.
        /// </summary>
        public BlockFlags Flags { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        public Block(Scene scene)
        {
            this.Scene = scene;
            this.Flags = BlockFlags.None;
            this.Owner = scene.ExportUser;
            foreach (TargetObjectDef obj in scene.Walk(Scene.WalkMode.DepthFirst))
            {
                if (!obj.IsBlock())
                    continue;
                String owner = obj.GetAttribute(AttrNames.BLOCK_OWNER, AttrDefaults.BLOCK_OWNER);
                if (!String.IsNullOrEmpty(owner))
                {
                    this.Owner = owner;
                    break;
                }
            }
        }
        #endregion // Constructor(s)
    }

} // LORVIVIO.SceneXml.MapExport namespace
