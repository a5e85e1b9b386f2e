/*
 * Represents one channel of a link node, rebuilt from stored metadata by FromTunable. The parent
 * link and each child link are decoded with ObjectLink.FromTunable, which resolves their targets
 * through the given ObjectLinkMgr. Reading one channel can therefore load further link nodes.
 */
using System;
using System.Collections.Generic;

using LORVIVIO.Metadata.Data;
using LORVIVIO.Metadata.Parser;
using LORVIVIO.Base.Editor;

namespace LORVIVIO.ObjectLinks
{
    public partial class ObjectLinkChannel : ILinkSerialisable,
                                     IObjectLinkChannel
    {
        #region Constants
        private static readonly String LINK_CHANNEL_NAME      = "Name";
        private static readonly String LINK_CHANNEL_TYPE      = "Channel";
        private static readonly String LINK_CHANNEL_CATEGORY  = "ChannelCategory";
        private static readonly String LINK_CHANNEL_PARENT    = "Parent";
        private static readonly String LINK_CHANNEL_CHILDREN  = "Children";
        #endregion

        #region IObjectLinkChannel Properties
        public String Name { get; private set; }
        public LinkChannel Channel { get; private set; }
        public LinkChannelCategory ChannelCategory { get; private set; }
        /// <summary>
        /// Internally settable so that ObjectLinkNode can replace or clear the parent during Link
        /// and Unlink.
        /// </summary>
        public IObjectLink Parent { get; internal set; }
        public IEnumerable<IObjectLink> Children { get; private set; }
        #endregion // IObjectLinkChannel Properties

        #region Constructors
        internal ObjectLinkChannel()
        {
            this.Children = new List<IObjectLink>();
        }

        /// <summary>
        /// Used when a link creates a new channel. Name and ChannelCategory keep their default
        /// values.
        /// </summary>
        internal ObjectLinkChannel(LinkChannel channel)
            : this()
        {
            this.Channel = channel;
        }
        #endregion // Constructors

        internal static ObjectLinkChannel FromTunable(ObjectLinkMgr linkMgr, ITunable channelTunable)
        {
			ObjectLinkChannel newChannel = new ObjectLinkChannel();
			ITunableStructure chStruct = channelTunable as ITunableStructure;

			newChannel.Name = (chStruct[LINK_CHANNEL_NAME] as StringTunable).Value;
			// Enum tunables are cast through int, so stored values map onto LinkChannel and
			// LinkChannelCategory by their numbers.
			newChannel.Channel = (LinkChannel)(int)(chStruct[LINK_CHANNEL_TYPE] as EnumTunable).Value;
			newChannel.ChannelCategory = (LinkChannelCategory)(int)(chStruct[LINK_CHANNEL_CATEGORY] as EnumTunable).Value;

            ITunableStructure parentStruct = chStruct[LINK_CHANNEL_PARENT] as ITunableStructure;
            // An empty stored GUID gives a null Parent, which means the channel has no parent.
            newChannel.Parent = ObjectLink.FromTunable(linkMgr, parentStruct);

            ITunableArray childArray = chStruct[LINK_CHANNEL_CHILDREN] as ITunableArray;
            // A fresh List is required, because ObjectLinkNode adds and removes children by
            // casting Children to List.
            newChannel.Children = new List<IObjectLink>();
            foreach (ITunable t in childArray)
            {
                ITunableStructure childStruct = (ITunableStructure)t;
                (newChannel.Children as List<IObjectLink>).Add(ObjectLink.FromTunable(linkMgr, childStruct));
            }
            return newChannel;
        }
    } // ObjectLinkChannel
} // LORVIVIO.ObjectLinks
