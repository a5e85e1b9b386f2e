/*
 * Builds a file spec from one tagged Perforce record, taking its revision, depot, client and local
 * paths and its mapped state from whichever keys the record carries.
 */
using Perforce.P4;

namespace LORVIVIO.Interop.Perforce
{
    /// <summary>
    /// Represents a perforce file on the server/client.
    /// </summary>
    public class MapAwareFileSpec : global::Perforce.P4.FileSpec
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="MapAwareFileSpec"/> class.
        /// </summary>
        public MapAwareFileSpec(TaggedObject taggedObject) : base()
        {
            // Revision keys are tried in the order workRev, haveRev, rev; -1 survives only when
            // none of them is present, because a failed TryParse sets the value to 0.
            int workingRev = -1;
            if (taggedObject.ContainsKey("workRev"))
            {
                int.TryParse(taggedObject["workRev"], out workingRev);
            }
            else if (taggedObject.ContainsKey("haveRev"))
            {
                int.TryParse(taggedObject["haveRev"], out workingRev);
            }
            else if (taggedObject.ContainsKey("rev"))
            {
                int.TryParse(taggedObject["rev"], out workingRev);
            }
            this.Version = new Revision(workingRev);

            string value;
            if (taggedObject.ContainsKey("depotFile"))
            {
                value = taggedObject["depotFile"];
                this.DepotPath = new DepotPath(PathSpec.UnescapePath(value));
            }

            if (taggedObject.ContainsKey("clientFile"))
            {
                value = taggedObject["clientFile"];
                // A clientFile that starts with "//" is in client syntax; any other value is also
                // taken as the local path.
                if (value.StartsWith("//"))
                {
                    this.ClientPath = new ClientPath(PathSpec.UnescapePath(value));
                }
                else
                {
                    this.ClientPath = new ClientPath(PathSpec.UnescapePath(value));
                    this.LocalPath = new LocalPath(PathSpec.UnescapePath(value));
                }
            }

			// A path key overrides any local path that was set from clientFile.
			if (taggedObject.ContainsKey("path"))
			{
				LocalPath = new LocalPath(taggedObject["path"]);
			}
            // Only the presence of the unmap key matters, not its value.
            this.IsMapped = !taggedObject.ContainsKey("unmap");
        }

        /// <summary>
        /// Gets a value indicating whether the file is mapped in perforce or not.
        /// </summary>
        public bool IsMapped { get; private set; }
    }
} // LORVIVIO.Interop.Perforce namespace
