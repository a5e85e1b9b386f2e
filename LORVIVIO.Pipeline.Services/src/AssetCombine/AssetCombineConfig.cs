/*
 * Reads and writes the list of asset-combine tasks as XML: a root element holding a Tasks element,
 * with one Task child per AssetCombineTask. Load parses a file through the private constructor.
 * The public constructor wraps tasks built in code. Save writes the same shape, so a saved file
 * can be loaded again.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace LORVIVIO.Pipeline.Services.AssetCombine
{
    public class AssetCombineConfig
    {
        /// <summary> The tasks tag name. </summary>
        private const string tasksElementName_ = "Tasks";

        /// <summary> The task tag name. </summary>
        private const string taskElementName_ = "Task";

        public static AssetCombineConfig Load(string pathname)
        {
            return new AssetCombineConfig(pathname);
        }

        private AssetCombineConfig(string pathname)
        {
            XDocument doc = XDocument.Load(pathname);
            // Only Task children of the root's first Tasks element are read, and the root's own
            // name is not checked. A missing Tasks element makes Element return null, so the call
            // chain throws.
            Tasks = doc.Root.Element(tasksElementName_).Elements(taskElementName_).Select(elem => new AssetCombineTask(elem)).ToArray();
        }

        public AssetCombineConfig(IEnumerable<AssetCombineTask> tasks)
        {
            Tasks = tasks.ToArray();
        }

        public IEnumerable<AssetCombineTask> Tasks { get; private set; }

        public void Save(string pathname)
        {
            XDocument doc = new XDocument(
                new XElement("Root",
                    new XElement(tasksElementName_,
                        this.Tasks.Select(task => task.ToXElement()))));
            doc.Save(pathname);
        }
    }
}
