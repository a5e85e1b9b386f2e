/*
 * Pairs an ITYP container with the file path it is written to. Both values are set once in the
 * constructor and have private setters, so code holding a node cannot repoint them.
 */
using LORVIVIO.SceneXml.MapExport.Project.GTA5.Collections;

namespace LORVIVIO.Pipeline.MapExportMetadata.MergeSplit_GTA5
{
internal class ITYPContainerNode
{
    #region Properties

    internal ITYPContainer Container
    {
        get;
        private set;
    }

    internal string Pathname
    {
        get;
        private set;
    }

    #endregion Properties

    #region Constructor(s)

    internal ITYPContainerNode(ITYPContainer container, string pathname)
    {
        this.Container = container;
        this.Pathname = pathname;
    }

    #endregion Constructor(s)
}

} // LORVIVIO.Pipeline.MapExportMetadata.MergeSplit_GTA5 namespace
