/*
 * Exercises the object link manager against .rlnk files in the dev branch's metadata folder. Each
 * fact makes fresh GUIDs and builds managers over an empty content tree of that branch. In a
 * finally block, each fact removes the link files those GUIDs map to, along with any folders left
 * empty. The first fact writes a link with one manager, reads it back with a second, and unlinks
 * it. The second fact writes a file by hand with a duplicated channel and checks what loading
 * keeps.
 */
using System;
using System.IO;
using System.Linq;
using LORVIVIO.Base.Logging;
using LORVIVIO.Configuration;
using LORVIVIO.ObjectLinks;
using LORVIVIO.Pipeline.Content;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Tests.Configuration;
using Xunit;
using File = System.IO.File;

namespace LORVIVIO.Tests.ObjectLinks
{
    /// <summary>
    /// Links stored as .rlnk files under the toolsroot branch's metadata, against
    /// definitions/tools/objectlinks/objectlinks.psc; each test removes what it wrote.
    /// </summary>
    [Collection("RS_TOOLSROOT")]
    public class ObjectLinkTests
    {
        private static IBranch Branch
        {
            // Single throws unless exactly one project is configured in the toolsroot
            // configuration.
            get { return ToolsRoot.Config.Projects.Single().Branches["dev"]; }
        }

        /// <summary>
        /// Each call returns a new manager, so a reader shares no nodes with the writer and must
        /// load them from the files.
        /// </summary>
        private static ObjectLinkMgr NewManager()
        {
            return new ObjectLinkMgr(new ContentTreeHelper(Factory.CreateEmptyTree(Branch)), Branch,
                LogFactory.CreateUniversalLog("ObjectLinkTests"));
        }

        /// <summary>
        /// A missing file is skipped. CleanDirsIfEmpty then prunes the guid's folder when it is
        /// empty, which the first fact shows stops at the metadata folder.
        /// </summary>
        private static void Clean(params Guid[] guids)
        {
            foreach (Guid guid in guids)
            {
                String path = MetaAssetResolver.GetMetaFilePath(Branch, guid, MetaTypes.MetaTypeLinks);
                if (File.Exists(path))
                    File.Delete(path);
                MetaAssetResolver.CleanDirsIfEmpty(Branch, Path.GetDirectoryName(path));
            }
        }

        [Fact]
        public void LinkIsWrittenResolvedFromFilesAndUnlinkRemovesTheFiles()
        {
            Guid lod = Guid.NewGuid(), hd = Guid.NewGuid();
            String export = Path.Combine(Branch.Export, "levels", "testbed");
            try
            {
                ObjectLinkMgr writer = NewManager();
                // The content nodes are zips that do not exist under the export folder, hence
                // LinkStatusNoAsset. This call links hd as the child of lod on the DrawableLod
                // channel.
                LinkStatusFlags status = writer.Link(LinkChannel.LinkChannelDrawableLod,
                    writer.GetContentNode(Path.Combine(export, "hd.zip")), hd, "hd_object",
                    writer.GetContentNode(Path.Combine(export, "lod.zip")), lod, "lod_object");
                Assert.Equal(LinkStatusFlags.LinkStatusNoAsset, status);
                // Flushing returns the GUIDs of the nodes it wrote, which are both sides of the
                // link. Both lists are sorted so that the order does not matter.
                Assert.Equal(new[] { hd, lod }.OrderBy(g => g), writer.FlushEditedNodes().OrderBy(g => g));
                Assert.True(File.Exists(MetaAssetResolver.GetMetaFilePath(Branch, hd, MetaTypes.MetaTypeLinks)));

                // A second manager reads both sides back: hd has lod as parent, lod has hd as child.
                ObjectLinkMgr reader = NewManager();
                IObjectLinkNode hdNode = reader.Resolve(hd);
                IObjectLinkChannel channel = hdNode.GetChannel(LinkChannel.LinkChannelDrawableLod);
                Assert.Equal("hd_object", hdNode.Name);
                Assert.Equal(lod, channel.Parent.Guid);
                Assert.Equal("lod_object", channel.Parent.Name);
                // The full paths are compared lower-cased, so only the location must match, not
                // its letter case.
                Assert.Equal(Path.GetFullPath(Path.Combine(export, "hd.zip")).ToLower(),
                    ((IFilesystemNode)hdNode.ContentNode).AbsolutePath.ToLower());
                IObjectLink child = reader.Resolve(lod).GetChannel(LinkChannel.LinkChannelDrawableLod).Children.Single();
                // The reader resolves each guid to one node object, so the child link of lod
                // targets the very hdNode resolved above.
                Assert.Same(hdNode, child.Target);
                // A channel on which the node has no link yields null, not an empty channel.
                Assert.Null(hdNode.GetChannel(LinkChannel.LinkChannelSceneLod));

                // Unlinking empties both nodes, so flushing deletes their files.
                Assert.True(reader.Unlink(LinkChannel.LinkChannelDrawableLod, hd, lod));
                // Both edited nodes are flushed, and since neither has links left, their files are
                // deleted rather than written.
                Assert.Equal(2, reader.FlushEditedNodes().Length);
                Assert.False(File.Exists(MetaAssetResolver.GetMetaFilePath(Branch, hd, MetaTypes.MetaTypeLinks)));
                Assert.False(File.Exists(MetaAssetResolver.GetMetaFilePath(Branch, lod, MetaTypes.MetaTypeLinks)));

                // Emptied folders go, up to the metadata folder.
                Clean(hd, lod);
                Assert.False(System.IO.Directory.Exists(Path.Combine(Branch.Metadata, "objectLinks")));
                Assert.True(System.IO.Directory.Exists(Branch.Metadata));
            }
            finally
            {
                Clean(hd, lod);
            }
        }

        [Fact]
        public void LoadingANodeDropsADuplicateChannelKeepingTheFirst()
        {
            Guid guid = Guid.NewGuid();
            String path = MetaAssetResolver.GetMetaFilePath(Branch, guid, MetaTypes.MetaTypeLinks);
            // A template for one channel item: {0} is the channel name and {1} the guid of its
            // only child. The item has no parent.
            String channel = "<Item><Name/><Channel>{0}</Channel><ChannelCategory>LinkChannelCatNone</ChannelCategory>"
                + "<Parent/><Children><Item><Name>other</Name><Guid>{1}</Guid></Item></Children></Item>";
            Guid first = Guid.NewGuid(), second = Guid.NewGuid();
            try
            {
                System.IO.Directory.CreateDirectory(Path.GetDirectoryName(path));
                // Both channel items are SceneLod; the first names first as its child, the second
                // names second.
                File.WriteAllText(path, "<LinkObject><Name>obj</Name><Guid>" + guid + "</Guid><AssetPath>"
                    + Path.Combine(Branch.Export, "obj.zip") + "</AssetPath><Channels>"
                    + String.Format(channel, "LinkChannelSceneLod", first) + String.Format(channel, "LinkChannelSceneLod", second)
                    + "</Channels></LinkObject>");

                ObjectLinkMgr manager = NewManager();
                IObjectLinkNode node = manager.Resolve(guid);
                // Flushed here, as the manager's finaliser would write pending nodes later.
                manager.FlushEditedNodes();

                // Only one SceneLod channel survives loading, and its child's guid shows that it
                // is the first item.
                IObjectLinkChannel kept = node.Channels.Single();
                Assert.Equal(LinkChannel.LinkChannelSceneLod, kept.Channel);
                Assert.Null(kept.Parent);
                IObjectLink unresolved = kept.Children.Single();
                // No link file exists for the child's guid, so the child stays unresolved.
                Assert.Equal(LinkStatusFlags.LinkStatusUnresolved, unresolved.StatusFlags);
                Assert.Equal(first, unresolved.Guid);
            }
            finally
            {
                Clean(guid);
            }
        }
    }
}
