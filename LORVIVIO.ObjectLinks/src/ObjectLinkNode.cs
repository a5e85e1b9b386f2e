/*
 * Models one linked object: its name, GUID, content node and link channels, loaded from and saved
 * to a metadata file derived from its GUID. FromTunable builds a node from a MetaFile and
 * registers it with the ObjectLinkMgr cache before it decodes the channels. Link and Unlink edit a
 * channel's parent or children, and ObjectLinkMgr calls them on both ends so that each side
 * records the other. Serialise writes the node to the path MetaAssetResolver gives for its GUID,
 * or deletes that file once no channels remain. Channels is kept as a List and changed through
 * casts.
 */
using LORVIVIO.Configuration;
using LORVIVIO.Base.Editor;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Metadata.Data;
using LORVIVIO.Metadata.Model;
using LORVIVIO.Metadata.Parser;
using LORVIVIO.Pipeline.Content;
using Directory = System.IO.Directory;
using File = System.IO.File;
using LORVIVIO.Pipeline.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace LORVIVIO.ObjectLinks
{
    public class ObjectLinkNode : ILinkSerialisable,
                                  IObjectLinkNode
    {
        #region Constants
        private static readonly String LINK_ROOT = "LinkObject";
        private static readonly String LINK_OBJECT_NAME = "Name";
        private static readonly String LINK_OBJECT_GUID = "Guid";
        private static readonly String LINK_OBJECT_ASSETPATH = "AssetPath";
        private static readonly String LINK_OBJECT_ASSETTYPE = "AssetType";
        private static readonly String LINK_OBJECT_CHANNELS = "Channels";
        private static readonly String LINK_OBJECT_PARENT = "LinkRoot";
        #endregion

        #region Private Members
        private MetaFile m_MetaFile;
        /// <summary>
        /// Path of the file last written for this node's own branch. It stays null until the first
        /// such Serialise and is used to remove a file left at an older path.
        /// </summary>
        private String m_Filename = null;
        /// <summary>
        /// Static, so the definition is built once, from the first manager that serialises, and is
        /// then shared by every node and manager.
        /// </summary>
        private static StructMember m_MetaDefinition = null;
        #endregion

        #region Properties
        public String Name { get; private set; }
        public Guid Guid { get; private set; }
        public IContentNode ContentNode { get; private set; }
        public IEnumerable<IObjectLinkChannel> Channels { get; private set; }
        #endregion


        #region Constructors & Internal Creation Methods
        internal ObjectLinkNode()
        {
            this.Channels = new List<IObjectLinkChannel>();
        }

        /// <summary>
        /// Used for nodes that ObjectLinkMgr.ResolveOrCreate makes when no meta file was found.
        /// Such a node starts with no channels.
        /// </summary>
        internal ObjectLinkNode(System.Guid guid, String name, IContentNode contentNode)
            : this()
        {
            this.Guid = guid;
            this.Name = name;
            this.ContentNode = contentNode;
        }

        internal static IObjectLinkNode FromTunable(ObjectLinkMgr linkMgr, MetaFile metaFile)
        {
            ObjectLinkNode newLinkNode = new ObjectLinkNode();

            ITunableStructure node = (ITunableStructure)metaFile.Members[LINK_ROOT];
            newLinkNode.Name = (node[LINK_OBJECT_NAME] as StringTunable).Value;
            newLinkNode.Guid = new System.Guid((node[LINK_OBJECT_GUID] as StringTunable).Value);
            // The stored asset path is turned into a content node through the manager's content
            // tree helper.
            newLinkNode.ContentNode = linkMgr.GetContentNode((node[LINK_OBJECT_ASSETPATH] as StringTunable).Value);
            // Add our new link object to the cache so we don't encounter deadlocks in the following lines.
            linkMgr.AddToEditedNodes(newLinkNode);

            // Each decoded link resolves its target through linkMgr. A link that points back at
            // this node finds it in the cache instead of loading this file again.
            ITunableArray channels = node[LINK_OBJECT_CHANNELS] as ITunableArray;

            newLinkNode.Channels = new List<IObjectLinkChannel>();
            foreach (ITunable t in channels)
            {
                (newLinkNode.Channels as List<IObjectLinkChannel>).Add(ObjectLinkChannel.FromTunable(linkMgr, t));
            }
            // Stored data may list one channel type more than once, and only the first entry of
            // each type is kept.
            newLinkNode.CleanChannels();
            return newLinkNode;
        }
        
        private StructMember GetPscDef(ObjectLinkMgr linkMgr)
        {
            // Built once per process, so later calls ignore linkMgr.
            if (m_MetaDefinition == null) 
			{
				Structure metaDefStruct = linkMgr.GetPscRootStruct();
                m_MetaDefinition = new StructMember(metaDefStruct, metaDefStruct);
            }
            return (m_MetaDefinition);
        }

        public StructureTunable ToTunable(StructMember objNodeDef, IModel parent)
        {
            // No channels means there is nothing to store, and Serialise treats a null result as a
            // request to delete the file.
            if (this.Channels.Count() <= 0)
                return null;

            // Members are looked up in the static m_MetaDefinition, so GetPscDef must have run
            // first. Serialise ensures this by calling it for the objNodeDef argument. A member
            // missing from the definition throws KeyNotFoundException, which Serialise catches.
            StructureTunable newStructTun = new StructureTunable(objNodeDef, parent);

            // Name
            newStructTun[LINK_OBJECT_NAME] = new StringTunable((m_MetaDefinition.Definition.Members[LINK_OBJECT_NAME] as StringMember), newStructTun, this.Name);
            // Guid
            newStructTun[LINK_OBJECT_GUID] = new StringTunable((m_MetaDefinition.Definition.Members[LINK_OBJECT_GUID] as StringMember), newStructTun, this.Guid.ToString());
            // Assetpath
            newStructTun[LINK_OBJECT_ASSETPATH] = new StringTunable((m_MetaDefinition.Definition.Members[LINK_OBJECT_ASSETPATH] as StringMember), newStructTun, (this.ContentNode as IFilesystemNode).AbsolutePath);

            ArrayMember channelArrayDef = (m_MetaDefinition.Definition.Members[LINK_OBJECT_CHANNELS] as ArrayMember);
            ArrayTunable channelArray = new ArrayTunable(channelArrayDef, newStructTun);
            // Each channel is written with the element definition of the Channels array.
            StructMember channelStructMemberDef = (channelArrayDef.ElementType as StructMember);

            // Channels
            foreach (ObjectLinkChannel c in this.Channels)
            {
                // The loop header casts each entry to ObjectLinkChannel, which holds for every
                // channel that FromTunable and Link create.
                channelArray.Add(c.ToTunable(channelStructMemberDef, channelArray));
            }
            newStructTun[LINK_OBJECT_CHANNELS] = channelArray;
            return newStructTun;
        }

        #endregion // Constructor & Internal Creation Methods


        #region IObjectLinkNode (Interface) Methods

        #region Link Channel Access
        public IObjectLinkChannel GetChannel(LinkChannel channel)
        {
            try
            {
                // First throws InvalidOperationException when no channel matches. That exception
                // is caught and turned into null, so callers test for null. If several entries
                // share a type, the first one is returned.
                return this.Channels.First(ch => ch.Channel == channel);
            }
            catch (InvalidOperationException)
            {
            }
            catch (ArgumentNullException)
            {
            }
            return null;
        }
        /// <summary>
        /// Keeps the first entry of each channel type, in list order, and removes the later
        /// duplicates. Looping over a ToList copy lets entries be removed from Channels during the
        /// loop. A channel that was already removed is still visited, but its group then holds only
        /// the kept entry.
        /// </summary>
        private void CleanChannels()
        {
            foreach (IObjectLinkChannel channel in this.Channels.ToList())
            {
                try
                {
                    List<IObjectLinkChannel> ch = this.Channels.Where(c => c.Channel == channel.Channel).ToList();
                    IObjectLinkChannel oldestChannelEntry = ch.FirstOrDefault();
                    foreach (IObjectLinkChannel c in ch)
                    {
                        if (c != oldestChannelEntry)
                        {
                            (this.Channels as List<IObjectLinkChannel>).Remove(c);
                        }
                    }
                }
                catch (InvalidOperationException)
                {
                }
                catch (ArgumentNullException)
                {
                }
            }
        }
        /// <summary>
        /// The parent is checked first. If it has targetGuid, the result is the parent or null
        /// depending on direction, and the children are not searched. Otherwise the first child
        /// with targetGuid is returned for AsChild or Either. With no match, First throws
        /// InvalidOperationException, which yields null.
        /// </summary>
        public IObjectLink FindLinkInChannel(System.Guid targetGuid, IObjectLinkChannel channel, SearchTroolean direction = SearchTroolean.Either)
        {
            try
            {
                if ((channel.Parent != null) && (channel.Parent.Guid == targetGuid))
                {
                    if (direction == SearchTroolean.AsParent || direction == SearchTroolean.Either)
                    {
                        return channel.Parent;
                    }
                    return null;
                }
                IObjectLink link = channel.Children.First(lnk => lnk.Guid == targetGuid);
                if (direction == SearchTroolean.AsChild || direction == SearchTroolean.Either)
                {
                    return link;
                }
			}
			catch (InvalidOperationException)
			{
			}
			return null;
		}

		/// <summary>
		/// Searches the channels in order with direction Either and returns the first hit, so a
		/// match in an earlier channel wins.
		/// </summary>
		public IObjectLink FindLink(Guid targetGuid)
		{
			foreach (IObjectLinkChannel channel in Channels)
			{
				IObjectLink result = FindLinkInChannel(targetGuid, channel);
				if (result != null)
				{
					return result;
				}
			}
			return null;
		}

        #endregion // Link Channel Access

        /// <summary>
        /// A content node that is not a filesystem node, including null, counts as missing.
        /// </summary>
        public bool AssetExistent()
        {
            if (!(this.ContentNode is IFilesystemNode))
            {
                return false;
            }
            return File.Exists((this.ContentNode as IFilesystemNode).AbsolutePath);
        }

        /// <summary>
        /// ObjectLinkMgr.Link calls this twice: on the source with asChild false to set the target
        /// as parent, then on the target with asChild true to add the source as a child. If a link
        /// to targetGuid already exists in that direction, it is returned and nothing is added.
        /// </summary>
        public IObjectLink Link(ObjectLinkMgr linkMgr, IContentNode targetContentNode, Guid targetGuid, LinkChannel channel, string targetname="undefined", bool asChild = false)
        {
            // First check if the target channel exists, if not we're creating it.
            IObjectLinkChannel ch = this.GetChannel(channel);
            if (ch == null)
            {
                ch = new ObjectLinkChannel(channel);
                (this.Channels as List<IObjectLinkChannel>).Add(ch);
            }
            // Now check if the correct link already exists in the channel, if so, return that link.
            IObjectLink targetLink = FindLinkInChannel(targetGuid, ch, (asChild ? SearchTroolean.AsChild : SearchTroolean.AsParent));
            if (targetLink != null)
            {
                return targetLink;
            }
            // Creating the ObjectLink resolves or creates the target node through linkMgr, which
            // caches any node it finds or creates.
            IObjectLink newLink = new ObjectLink(linkMgr, targetGuid, targetname, targetContentNode);
            // If none exists create a new one.
            if (asChild)
            {
                (ch.Children as List<IObjectLink>).Add(newLink);
            }
            else {
                // A channel has a single parent. Replacing it first removes this node from the old
                // parent's children, so the old parent no longer lists it.
                IObjectLink oldParentLink = ch.Parent;
                if (oldParentLink != null)
                {
                    oldParentLink.Target.Unlink(this, ch.Channel, true);
                }
                oldParentLink = null;
                (ch as ObjectLinkChannel).Parent = newLink;
            }
            return newLink;
        }

        /// <summary>
        /// Children are matched by reference to the target node and the parent by GUID. Afterwards
        /// the channel is dropped once it has no parent and no children. The result is true only
        /// when a link was removed.
        /// </summary>
        public bool Unlink(IObjectLinkNode linkTarget, LinkChannel channel, bool isChild = false)
        {
            // first get the correct channel, return false if no channel is found
            IObjectLinkChannel ch = this.GetChannel(channel);
            if (ch == null)
            {
                return false;
            }

            bool result = false;

            // Check in case it is a child we're removing or a parent and erase in the appropriate list
            if (isChild)
            {
                List<IObjectLink> ch_children = ch.Children as List<IObjectLink>;
                try
                {
                    // First throws InvalidOperationException when no child targets linkTarget, and
                    // the catch leaves the result false.
                    IObjectLink childToDelete = ch_children.First(qLink => qLink.Target == linkTarget);
                    result = (ch.Children as List<IObjectLink>).Remove(childToDelete);
                }
                catch (InvalidOperationException)
                {
                    // no children to erase, do nothing.
                }
            }
            else
            {
                if (ch.Parent != null)
                {
                    if (ch.Parent.Guid == linkTarget.Guid)
                    {
                        (ch as ObjectLinkChannel).Parent = null;
                        result = true;
                    }
                }
            }
            // Runs for both directions and also when nothing was removed, so an already empty
            // channel is cleared as well.
            if (ch.Parent == null)
            {
                if (ch.Children.Count() <= 0)
                {
                    (this.Channels as List<IObjectLinkChannel>).Remove(ch);
                }
            }
            return result;
        }
        /// <summary>
        /// With branchOption, the file is written under that branch, and the path tracked for the
        /// node's own branch is neither moved nor updated.
        /// </summary>
        public bool Serialise(ObjectLinkMgr linkMgr, IBranch branchOption = null)
        {
            string metaFilePath = MetaAssetResolver.GetMetaFilePath(branchOption == null ? linkMgr.Branch : branchOption, Guid, MetaTypes.MetaTypeLinks);
            // If the two filenames don't match up any more delete the old file.
            if (branchOption == null && m_Filename != metaFilePath)
            {
                try
                {
                    // m_Filename is null before the first own-branch save. File.Exists returns
                    // false for null, so nothing is deleted then.
                    if (File.Exists(m_Filename))
                    {
                        File.Delete(m_Filename);
                    }
                }
                catch (System.Exception)
                {
                    linkMgr.Log.ToolError("trying to delete old link file failed: {0}", m_Filename);
                }
            }
            if (branchOption == null)
                m_Filename = metaFilePath;
            this.CleanChannels();
            StructureTunable metaDataRoot = null;
            try
            {
                // A changed definition shows up here as KeyNotFoundException. The existing file is
                // then kept and false is returned.
                metaDataRoot = this.ToTunable(GetPscDef(linkMgr), null);
            }
            catch (KeyNotFoundException)
            {
                linkMgr.Log.ToolError("There has been a KeyNotFoundException during attempted meta data serialisation. Likely the psc file has changed.");
                return false;
            }
            if (metaDataRoot == null)
            {
                // Nothing to do here, just delete the correct filename.
                try
                {
                    if (File.Exists(metaFilePath))
                    {
                        File.Delete(metaFilePath);
                    }
                }
                catch (System.Exception)
                {
                    linkMgr.Log.ToolError("Link deletion failed for file {0}", metaFilePath);
                }
                // Returns true even when deletion fails. Save failures further down also return
                // true; false comes only from a definition mismatch.
                return true;
            }

            // Check for and create directories
            XmlDocument doc = new XmlDocument();
            // Creates the nested folders that the meta path builds from the GUID's leading
            // characters, if they do not exist yet.
            string dirPath = Path.GetDirectoryName(metaFilePath);
            if (!Directory.Exists(dirPath))
            {
                Directory.CreateDirectory(dirPath);
            }

            doc.AppendChild(metaDataRoot.Serialise(doc, true));
            try
            {
                doc.Save(metaFilePath);
            }
            catch (Exception)
            {
                linkMgr.Log.ToolError("Link saving failed for file {0}", metaFilePath);
            }
            return true;
        }
        #endregion // IObjectLinkNode (Interface) Methods

    } // ObjectLinkNode
} // LORVIVIO.ObjectLinks
