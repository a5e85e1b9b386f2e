using System;

using LORVIVIO.Pipeline.Content;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Configuration;
using LORVIVIO.ObjectLinks;
using LORVIVIO.Base.Logging.Universal;

namespace LORVIVIO.MaxUtils
{

    /// <summary>
    /// Wraps the base manager so callers can pass GUIDs as strings and channels as ints.
    /// </summary>
    public class MaxObjectLinkMgr : ObjectLinkMgr
    {
        public MaxObjectLinkMgr(ContentTreeHelper ctHelper, IBranch branch, IUniversalLog log)
            : base(ctHelper, branch, log)
        {
            

        }
        /// <summary>
        /// Searches for an existing object link that has the specified guid and
        /// if found it checks if the source name exists in the object links source
        /// array matches.  If it doesn't a new entry is added to the source list
        /// with the specified source name and asset.
        /// If a existing object link isn't found, a new instance will be created
        /// for the specified name, guid and asset.
        /// </summary>
        /// <param name="guid"></param>
        /// <param name="name"></param>
        /// <param name="contentNode"></param>
        /// <returns></returns>
        public IObjectLinkNode ResolveOrCreate(String guid, String name, IContentNode contentNode)
        {
            // new Guid throws FormatException when guid is not a valid GUID string.
            return base.ResolveOrCreate(new Guid(guid), name, contentNode);
        }

        public LinkStatusFlags Link(int channel, IContentNode sourceContentNode, String sourceGuid, String sourceName,
            IContentNode targetContentNode, String targetGuid, String targetName)
        {
            return base.Link((LinkChannel)channel, sourceContentNode, new Guid(sourceGuid), sourceName, targetContentNode,
                new Guid(targetGuid), targetName);
        }

        /// <summary>
        /// An empty targetGuidStr passes Guid.Empty to the base Unlink. The result is Done whether
        /// or not the base call succeeded.
        /// </summary>
        public LinkStatusFlags Unlink(int channel, String sourceGuidStr, String targetGuidStr = "")
        {
            Guid targetGuid = new Guid();
            if (targetGuidStr != string.Empty)
                targetGuid = new Guid(targetGuidStr);

            LinkStatusFlags retVal = LinkStatusFlags.Done;
            if(base.Unlink((LinkChannel)channel, new Guid(sourceGuidStr), targetGuid))
            {
                retVal = LinkStatusFlags.Done;
            }
            else
            {
                retVal = LinkStatusFlags.Done;
            }
            return retVal;
        }
    }
}
