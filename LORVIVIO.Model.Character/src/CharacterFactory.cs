using System;
using System.IO;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Logging;
using LORVIVIO.Configuration;
using LORVIVIO.Model.Common;

namespace LORVIVIO.Model.Character
{
    /// <summary>
    /// Creates a branch's character collection from its export data or from the statistics
    /// database.
    /// </summary>
    public static partial class CharacterFactory
    {
        #region Constants
        /// <summary>
        /// The characters' export folder: a folder per category holding a scene xml per character.
        /// </summary>
        private const String c_characterExportDirectory = @"$(export)/models/cdimages";
        #endregion // Constants

        #region Static Controller Methods
        /// <summary>
        /// Creates the characters from the given source: the branch's export data (SceneXml, or SourceControl) or
        /// the statistics database's build (Database; a null build identifier means the latest).
        /// </summary>
        public static ICharacterCollection CreateCollection(DataSource source, IBranch branch = null, String buildIdentifier = null)
        {
            if (source == DataSource.SceneXml || source == DataSource.SourceControl)
            {
                if (branch == null)
                {
                    throw new ArgumentNullException("branch", "Branch must be supplied when creating a character collection from SceneXml.");
                }
                return CreateCollectionFromExportData(branch);
            }
            else if (source == DataSource.Database)
            {
                return CreateCollectionFromDatabase(buildIdentifier);
            }
            throw new ArgumentException(String.Format("Unknown data source '{0}' specified while creating a character collection.", source));
        }
        #endregion // Static Controller Methods

        #region Private Methods
        /// <summary>
        /// A character for each scene xml file in the category folders of the export data.
        /// </summary>
        private static ICharacterCollection CreateCollectionFromExportData(IBranch branch)
        {
            String exportDataPath = branch.Environment.Subst(c_characterExportDirectory);
            LocalCharacterCollection collection = new LocalCharacterCollection(exportDataPath);
            foreach (CharacterCategory category in Enum.GetValues(typeof(CharacterCategory)))
            {
                String categoryPath = Path.Combine(exportDataPath, category.GetDescriptionValue());
                if (!Directory.Exists(categoryPath))
                {
                    Log.Log__Message("No {0} export folder at '{1}'.", category, categoryPath);
                    continue;
                }

                foreach (String sceneXml in Directory.GetFiles(categoryPath, "*.xml"))
                {
                    collection.Add(new LocalCharacter(Path.GetFileNameWithoutExtension(sceneXml), category, collection));
                }
            }
            return collection;
        }
        #endregion // Private Methods
    } // CharacterFactory
} // LORVIVIO.Model.Character
