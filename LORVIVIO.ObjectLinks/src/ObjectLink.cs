/*
 * Holds one end of a link as seen from its owning channel: the target node when ObjectLinkMgr can
 * resolve it, otherwise just the stored name and GUID. The constructor resolves the target and
 * sets the status flags. FromTunable rebuilds a link from stored metadata, and ToTunable writes
 * the name and GUID back. Name, Guid and ContentNode prefer the live target and refresh their
 * cached fields from it on each read.
 */
using LORVIVIO.Base.Editor;
using LORVIVIO.Metadata.Data;
using LORVIVIO.Metadata.Parser;
using LORVIVIO.Pipeline.Content;
using LORVIVIO.Pipeline.Core;
using System;

namespace LORVIVIO.ObjectLinks
{
    public class ObjectLink : ILinkSerialisable,
                              IObjectLink
    {
        #region Constants
        private static readonly String LINK_NAME = "Name";
        private static readonly String LINK_GUID = "Guid";
        private static readonly String LINK_ASSETPATH = "AssetPath";
        #endregion

        #region Properties
        /// <summary>
        /// LinkStatusNoAsset and LinkStatusUnresolved are set only in the constructor.
        /// </summary>
        public LinkStatusFlags StatusFlags { get; private set; }

        public IObjectLinkNode Target { get; private set; }

        public string Name
        {
            get
            {
                if (this.Target != null)
                {
                    m_Name = this.Target.Name;
                }
                return m_Name;
            }
        }

        public Guid Guid
        {
            get
            {
                if (this.Target != null)
                {
                    m_Guid = this.Target.Guid;
                }
                return m_Guid;
            }
        }

        public IContentNode ContentNode
        {
            get
            {
                if (this.Target != null)
                {
                    m_ContentNode = this.Target.ContentNode;
                }
                return m_ContentNode;
            }
        }
        #endregion


        #region Private Members

        private IContentNode m_ContentNode;
        private string m_Name;
        private Guid m_Guid;
        #endregion

        #region Constructors & Internal Methods
        internal ObjectLink(ObjectLinkMgr linkMgr, Guid guid, string name, IContentNode contentNode = null)
        {
            LinkStatusFlags linkStatus = LinkStatusFlags.LinkStatusNone;
            // Resolving first lets an already loaded or edited node be reused. A new node is
            // created only when a content node is passed in, and FromTunable passes none.
            IObjectLinkNode targetAsset = linkMgr.Resolve(guid);
            if (targetAsset == null && contentNode != null)
            {
                targetAsset = linkMgr.ResolveOrCreate(guid, name, contentNode);
            }
            if (targetAsset != null)
            {
                // The target node exists but its asset file is missing, so the link stays resolved
                // and is only flagged.
                if (!targetAsset.AssetExistent())
                {
                    linkStatus |= LinkStatusFlags.LinkStatusNoAsset;
                }
                m_Name = targetAsset.Name;
                m_Guid = targetAsset.Guid;
                this.Target = targetAsset;
            }
            else
            {
                // An unresolved link keeps the stored name and GUID, so saving it keeps the link.
                m_Name = name;
                m_Guid = guid;
                linkStatus = LinkStatusFlags.LinkStatusUnresolved;
            }

            this.StatusFlags = linkStatus;
        }

        internal static IObjectLink FromTunable(ObjectLinkMgr linkMgr, ITunableStructure linkDef)
        {
            // A stored link with an empty GUID means an empty slot, for example a channel without a
            // parent.
            if (String.IsNullOrEmpty((linkDef[LINK_GUID] as StringTunable).Value))
            {
                // nothing to do here, this is not an error
                return null;
            }
            string name = (linkDef[LINK_NAME] as StringTunable).Value;
            // new Guid throws FormatException for a non-empty stored value that is not a GUID.
            Guid guid = new Guid((linkDef[LINK_GUID] as StringTunable).Value);
            return new ObjectLink(linkMgr, guid, name);
            
        }

		public StructureTunable ToTunable(StructMember metaDefinition, IModel parent)
        {
            StructureTunable structTun = new StructureTunable(metaDefinition, parent);
            // Writes the cached fields, which hold the target's values from construction or from
            // the latest Name or Guid read.
            structTun[LINK_NAME] = new StringTunable((metaDefinition.Definition.Members[LINK_NAME] as StringMember), structTun, this.m_Name);
            structTun[LINK_GUID] = new StringTunable((metaDefinition.Definition.Members[LINK_GUID] as StringMember), structTun, this.m_Guid.ToString());
            return structTun;
        }

        #endregion    
    } // ObjectLink

} // LORVIVIO.ObjectLinks
