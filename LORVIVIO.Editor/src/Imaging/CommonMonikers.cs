/*
 * Names the images of the common commands as monikers built from one fixed catalogue GUID and a
 * small integer id. The class holds no images. Each property builds a new ImageMoniker from
 * CatalogGuid and its id, and a manifest defining images under that GUID decides which file each
 * id shows. Changing CatalogGuid would detach every moniker here from the images its manifest
 * defines.
 */
using System;

namespace LORVIVIO.Editor.Imaging
{
    /// <summary>
    /// The monikers of the images shared by the common commands: one catalogue GUID, one local
    /// id per image. An image manifest loaded through <see cref="SystemImageManifests"/> maps
    /// them to image files.
    /// </summary>
    public static class CommonMonikers
    {
        #region Fields
        /// <summary>
        /// The GUID of the common image catalogue; manifests define the images under it.
        /// </summary>
        public static readonly Guid CatalogGuid = new Guid("5C4E3C0B-8A51-4B4E-9F6A-2E1D7C3B9A10");
        #endregion

        #region Properties
        /// <summary>
        /// Ids run from 1 to 22 in the alphabetical order of the property names. Each id must stay
        /// unique and match the manifest entry, so renumbering an existing property makes it show
        /// another image.
        /// </summary>
        public static ImageMoniker Collapse
        {
            get { return new ImageMoniker(CatalogGuid, 1); }
        }

        public static ImageMoniker CollapseAll
        {
            get { return new ImageMoniker(CatalogGuid, 2); }
        }

        public static ImageMoniker Copy
        {
            get { return new ImageMoniker(CatalogGuid, 3); }
        }

        public static ImageMoniker Cut
        {
            get { return new ImageMoniker(CatalogGuid, 4); }
        }

        public static ImageMoniker Delete
        {
            get { return new ImageMoniker(CatalogGuid, 5); }
        }

        public static ImageMoniker Exit
        {
            get { return new ImageMoniker(CatalogGuid, 6); }
        }

        public static ImageMoniker Expand
        {
            get { return new ImageMoniker(CatalogGuid, 7); }
        }

        public static ImageMoniker ExpandAll
        {
            get { return new ImageMoniker(CatalogGuid, 8); }
        }

        public static ImageMoniker FindInFiles
        {
            get { return new ImageMoniker(CatalogGuid, 9); }
        }

        public static ImageMoniker MailApplicationLog
        {
            get { return new ImageMoniker(CatalogGuid, 10); }
        }

        public static ImageMoniker MoveDown
        {
            get { return new ImageMoniker(CatalogGuid, 11); }
        }

        public static ImageMoniker MoveUp
        {
            get { return new ImageMoniker(CatalogGuid, 12); }
        }

        public static ImageMoniker OpenedFolder
        {
            get { return new ImageMoniker(CatalogGuid, 13); }
        }

        public static ImageMoniker Paste
        {
            get { return new ImageMoniker(CatalogGuid, 14); }
        }

        public static ImageMoniker Redo
        {
            get { return new ImageMoniker(CatalogGuid, 15); }
        }

        public static ImageMoniker Refresh
        {
            get { return new ImageMoniker(CatalogGuid, 16); }
        }

        public static ImageMoniker ReportBug
        {
            get { return new ImageMoniker(CatalogGuid, 17); }
        }

        public static ImageMoniker Save
        {
            get { return new ImageMoniker(CatalogGuid, 18); }
        }

        public static ImageMoniker SaveAll
        {
            get { return new ImageMoniker(CatalogGuid, 19); }
        }

        public static ImageMoniker Undo
        {
            get { return new ImageMoniker(CatalogGuid, 20); }
        }

        public static ImageMoniker ViewApplicationLog
        {
            get { return new ImageMoniker(CatalogGuid, 21); }
        }

        public static ImageMoniker ViewHelp
        {
            // A new common image needs an unused id here, 23 being the next free one, and a
            // manifest entry with that same id.
            get { return new ImageMoniker(CatalogGuid, 22); }
        }
        #endregion
    } // LORVIVIO.Editor.Imaging.CommonMonikers {Class}
} // LORVIVIO.Editor.Imaging {Namespace}
