using System;
using System.Collections.Generic;

using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Metadata.Model;
using LORVIVIO.Metadata.Parser;
using LORVIVIO.Pipeline.Content;
using Directory = System.IO.Directory;
using File = System.IO.File;
using LORVIVIO.Pipeline.Core;
using System.IO;

namespace LORVIVIO.ObjectLinks
{
	/// <summary>
	/// Caches every resolved or created node by GUID until the nodes are flushed to disk.
	/// </summary>
	public class ObjectLinkMgr
	{
		#region Constants
		private static readonly String LINK_ROOT = "LinkObject";
		#endregion

		#region Public Properties
		public IUniversalLog Log
		{
			get;
			set;
		}
		public ContentTreeHelper CTreeHelper
		{
			get;
			set;
		}
		public IBranch Branch
		{
			get;
			set;
		}
		#endregion
		
		#region Private Members
		private Dictionary<System.Guid, IObjectLinkNode> m_EditedNodes;
		#endregion

		#region Constructors
		private ObjectLinkMgr()
		{
			m_EditedNodes= new Dictionary<Guid, IObjectLinkNode>();
		}

		public ObjectLinkMgr(ContentTreeHelper ctHelper, IBranch branch, IUniversalLog log)
			:this()
		{
			CTreeHelper = ctHelper;
			Branch = branch;
			Log = log;
		}

		~ObjectLinkMgr()
		{
			// The finaliser writes out pending nodes. It runs on the finaliser thread, where Log
			// and other managed objects may already be finalised.
			try
			{
				FlushEditedNodes();
			}
			catch (Exception)
			{
				// Nothing can be reported or rethrown from the finaliser thread.
			}
		}
		#endregion

		#region Business & Class Methods
		public Structure GetPscRootStruct()
		{
			return MetaAssetResolver.GetPscRootStruct(this.Branch, "objectlinks")[LINK_ROOT];
		}

		public IContentNode GetContentNode(String assetPath)
		{
			return CTreeHelper.CreateFile(assetPath);
		}

		/// <summary>
		/// Returns the cached node when there is one; otherwise loads it from the meta file.
		/// Returns null when there is neither.
		/// </summary>
		public IObjectLinkNode Resolve(Guid guid)
		{
			IObjectLinkNode objectLinkNode = null;
			if (m_EditedNodes.ContainsKey(guid))
			{
				objectLinkNode = m_EditedNodes[guid];
			}
			else
			{
				string metaFilePath = MetaAssetResolver.GetMetaFilePath(Branch, guid, MetaTypes.MetaTypeLinks);
				if (File.Exists(metaFilePath))
				{
					MetaFile file = new MetaFile(metaFilePath, GetPscRootStruct());
					objectLinkNode = ObjectLinkNode.FromTunable(this, file);
				}
			}
			if (objectLinkNode != null)
			{
				// A loaded node has already been cached inside FromTunable, so this add does
				// nothing in that case.
				AddToEditedNodes(objectLinkNode);
			}

			return objectLinkNode;
		}

		public bool AddToEditedNodes(IObjectLinkNode obj)
		{
			if (!m_EditedNodes.ContainsKey(obj.Guid))
			{
				m_EditedNodes.Add(obj.Guid, obj);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Writes out every cached node and returns the GUIDs written. On the first failure it
		/// stops and leaves the cache intact, so later calls retry the nodes already written as
		/// well.
		/// </summary>
		public System.Guid[] FlushEditedNodes()
		{
			List<System.Guid> flushedGuids = new List<System.Guid>();
			foreach (KeyValuePair<Guid, IObjectLinkNode> pair in m_EditedNodes)
			{
                if (!(pair.Value as ObjectLinkNode).Serialise(this)) {
                    Log.ErrorCtx(pair.Value.Name, "Serialising of obect {0} with guid {1} failed. Aborting cache flush.", pair.Value.Name, pair.Key);
                    return flushedGuids.ToArray();
                }
                flushedGuids.Add(pair.Key);
			}
			m_EditedNodes.Clear();
			return flushedGuids.ToArray();
		}

        ///<summary>
        /// Given a name and content node this function will either resolve a meta file linking that guid,
        /// retain changes for that guid in the local cache or create a brand new meta link file.
        ///</summary>
		public IObjectLinkNode ResolveOrCreate(System.Guid guid, string name, IContentNode cn)
		{
			// An empty GUID never produces a node, so callers must handle null.
			if (guid == System.Guid.Empty)
			{
				return null;
			}
			IObjectLinkNode linkObject = Resolve(guid);
			// A mismatched asset path is only logged. The existing node keeps its former content
			// node.
			if(linkObject != null && linkObject.ContentNode != null && 
				(cn as IFilesystemNode).AbsolutePath != (linkObject.ContentNode as IFilesystemNode).AbsolutePath)
			{
					Log.Error("The target asset for this link was formerly set to " + (linkObject.ContentNode as IFilesystemNode).AbsolutePath);
			}

			// If we didn't resolve one from the type create one from the meta data.
			if (linkObject == null)
			{
				linkObject = new ObjectLinkNode(guid, name, cn);
			}

			if (linkObject != null)
			{
				AddToEditedNodes(linkObject);
			}

			return linkObject;
		}

		/// <summary>
		/// Sets the target as the source's parent on the channel, then records the source as a
		/// child on the target, so both sides agree.
		/// </summary>
		public LinkStatusFlags Link(LinkChannel channel, IContentNode sourceContentNode, System.Guid sourceGuid, string sourceName,
																		 IContentNode targetContentNode, System.Guid targetGuid, string targetName)
		{
			// The result of ResolveOrCreate is not checked, so an empty source GUID throws here.
			IObjectLinkNode linkA = ResolveOrCreate(sourceGuid, sourceName, sourceContentNode);
			IObjectLink localLink = linkA.Link(this, targetContentNode, targetGuid, channel, targetName, false);

			if (localLink == null)
			{
				return LinkStatusFlags.LinkStatusUnresolved;
			}
			localLink.Target.Link(this, linkA.ContentNode, linkA.Guid, channel, linkA.Name, true);
			return localLink.StatusFlags;
		}

		public bool Unlink(LinkChannel channel, System.Guid sourceGuid, System.Guid targetGuid)
		{
			IObjectLinkNode sourceLinkObject = this.Resolve(sourceGuid);
			IObjectLinkNode targetLinkObject = this.Resolve(targetGuid);
			
			// In case the link target doesn't exist, check if the source link object has a parent (link target) of the desired channel set.
			// This can be the case in link groups, for example the factory parent assignments of a template will only show up at the object itself aka sourceGuid, while the parent guid is empty.
			if (sourceLinkObject == null)
			{
				return false;
			}

			if (targetLinkObject == null)
			{
				IObjectLinkChannel ch = sourceLinkObject.GetChannel(channel);
				if (ch == null || ch.Parent == null || ch.Parent.Target == null)
				{
					return false;
				}
				targetLinkObject = ch.Parent.Target;
			}

			// The source holds the target as its parent, so isChild false removes the parent
			// entry. The target holds the source among its children.
			bool isChild = sourceLinkObject.Unlink(targetLinkObject, channel, false);
			bool isParent = targetLinkObject.Unlink(sourceLinkObject, channel, true);
			if (!isChild)
			{
				Log.WarningCtx(sourceLinkObject.Name, "Couldn't find link from {0} to {1}", sourceLinkObject.Name, targetLinkObject.Name);
			}
			if(!isParent)
			{
				Log.WarningCtx(targetLinkObject.Name, "Couldn't find link from {0} to {1}", targetLinkObject.Name, sourceLinkObject.Name);
			}
			return isChild && isParent;
		}

		public bool Serialise(System.Guid guid)
		{
			// Resolving also caches the node, so a node not yet cached stays pending after this
			// call.
			ObjectLinkNode objLinkNode = this.Resolve(guid) as ObjectLinkNode;
			if(objLinkNode == null)
				return false;
			return objLinkNode.Serialise(this);
		}
		#endregion
	}
} // LORVIVIO.ObjectLinks
