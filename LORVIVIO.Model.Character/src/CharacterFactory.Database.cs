using System;
using LORVIVIO.Model.Common;
using LORVIVIO.Statistics.Client.ServiceClients;
using LORVIVIO.Statistics.Common.Dto.GameAssets;

namespace LORVIVIO.Model.Character
{
    /// <summary>
    /// The statistics database side of the character factory.
    /// </summary>
    public static partial class CharacterFactory
    {
        #region Private Methods
        /// <summary>
        /// The characters the statistics server holds for a build (the latest when no build is
        /// named).
        /// </summary>
        private static ICharacterCollection CreateCollectionFromDatabase(String buildIdentifier)
        {
            using (BuildClient client = new BuildClient())
            {
                if (buildIdentifier == null)
                {
                    buildIdentifier = client.GetLatest().Identifier;
                }

                SingleBuildCharacterCollection collection = new SingleBuildCharacterCollection(buildIdentifier);
                foreach (CharacterDto dto in client.GetAllCharactersForBuild(buildIdentifier).Items)
                {
                    collection.Add(new DbCharacter(dto.Name, (CharacterCategory)Enum.Parse(typeof(CharacterCategory), dto.Category), collection));
                }
                return collection;
            }
        }
        #endregion // Private Methods
    } // CharacterFactory
} // LORVIVIO.Model.Character
