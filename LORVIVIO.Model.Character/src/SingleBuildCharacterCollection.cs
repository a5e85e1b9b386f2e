using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Model.Common;
using LORVIVIO.Statistics.Client.ServiceClients;
using LORVIVIO.Base.Logging;

namespace LORVIVIO.Model.Character
{
    /// <summary>
    /// Collection whose characters are DbCharacter items loaded from the build-statistics service
    /// for one build identifier.
    /// </summary>
    public class SingleBuildCharacterCollection : CharacterCollectionBase
    {
        #region Properties
        /// <summary>
        /// Expose the build identifier for the build that the stats came from
        /// </summary>
        public string BuildIdentifier
        {
            get;
            protected set;
        }
        #endregion // Properties

        #region Constructor(s)
        public SingleBuildCharacterCollection(string buildIdentifier)
            : base()
        {
            this.BuildIdentifier = buildIdentifier;
        }
        #endregion // Constructor(s)

        #region Public Methods
        /// <summary>
        /// Loads the actual stat data for this asset
        /// </summary>
        public override void LoadStats(IEnumerable<StreamableStat> statsToLoad)
        {
            try
            {
                // A single client is reused for every character to avoid one connection per
                // request.
                using (BuildClient client = new BuildClient())
                {
                    foreach (ICharacter character in this.AllCharacters)
                    {
                        // One failing character ends the loop, so later characters stay unloaded;
                        // the exception is logged and swallowed.
                        if (!character.AreStatsLoaded(statsToLoad))
                        {
                            // Get the character out of the database based on the build identifier.
                            LORVIVIO.Statistics.Common.Dto.GameAssets.Bundles.CharacterStatBundleDto bundle = client.GetCharacterStat(this.BuildIdentifier, character.Hash.ToString());
                            (character as DbCharacter).LoadStatsFromDatabase(bundle);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Log__Exception(ex, "Unhandled exception while retrieving stats from the database.");
            }
        }
        #endregion // Public Methods
    } // SingleBuildCharacterCollection
} // LORVIVIO.Model.Character
