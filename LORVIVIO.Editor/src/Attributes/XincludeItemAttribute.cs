using System;

namespace LORVIVIO.Editor.Attributes
{
    /// <summary>
    /// Represents attribute that controls how xinclude items are saved. Lets you change the folder
    /// structure and change the name of the file that is getting saved out.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class XincludeItemAttribute : Attribute
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="XincludeItemAttribute"/> class.
        /// </summary>
        /// <param name="subFolderName">
        /// The folder to place the file within. By default this is an empty string which means
        /// that the file is placed within the base folder.
        /// </param>
        /// <param name="useMemberNameForFolder">
        /// Specifies whether the name of the member containing the xinclude items should be used
        /// as a additional subfolder between the specified folder name and the file name.
        /// </param>
        /// <param name="filename">
        /// The name of the file to save out as. Defaults to null which means the filename created
        /// by the preexisting system is used.
        /// </param>
        /// <param name="calculateFilename">
        /// Specifies whether the filename should be calculated by taking the name value of all the
        /// items in the xincludes collection, appended with the name of the containing member
        /// name.
        /// </param>
        public XincludeItemAttribute(
            string subFolderName = "",
            bool useMemberNameForFolder = false,
            string filename = null,
            bool calculateFilename = false)
        {
            // The default SubFolderName is an empty string, while the default Filename is null, so
            // consumers must tell "not set" apart differently for each. CalculateFilename and
            // Filename can both be set; this constructor does not choose between them.
            this.SubFolderName = subFolderName;
            this.UseMemberNameForFolder = useMemberNameForFolder;
            this.Filename = filename;
            this.CalculateFilename = calculateFilename;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the name of the sub folder to save the xinclude file into.
        /// </summary>
        public string SubFolderName { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the containing item name should be used in the folder
        /// structure.
        /// </summary>
        public bool UseMemberNameForFolder { get; private set; }

        /// <summary>
        /// Gets the name of the file to save out to.
        /// </summary>
        public string Filename { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the filename should be calculated by taking the name
        /// value of each item within the collection, appended with the member name.
        /// </summary>
        public bool CalculateFilename { get; private set; }
        #endregion
    } // LORVIVIO.Editor.Attributes.XincludeItemAttribute {Class}
} // LORVIVIO.Editor.Attributes {Namespace}
