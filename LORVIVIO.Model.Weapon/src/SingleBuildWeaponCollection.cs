namespace LORVIVIO.Model.Weapon
{
    using System;
    using System.Collections.Generic;
    using LORVIVIO.Base.Logging;
    using LORVIVIO.Model.Common;
    using LORVIVIO.Statistics.Client.ServiceClients;
    using LORVIVIO.Statistics.Common.Dto.GameAssets.Bundles;

    /// <summary>
    /// Weapon collection backed by the statistics database for a single build.
    /// </summary>
    public class SingleBuildWeaponCollection : WeaponCollectionBase
    {
        #region Properties
        /// <summary>
        /// Identifier of the build this collection was created for.
        /// </summary>
        public String BuildIdentifier { get; protected set; }
        #endregion // Properties

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public SingleBuildWeaponCollection(String buildIdentifier)
        {
            this.BuildIdentifier = buildIdentifier;
        }
        #endregion // Constructor

        #region IStreamableObject Methods
        /// <summary>
        /// Loads the requested statistics for each weapon from the database.
        /// </summary>
        public override void LoadStats(IEnumerable<StreamableStat> statsToLoad)
        {
            try
            {
                // One client serves all weapons. Only weapons still missing any requested stat go
                // to the database.
                using (BuildClient client = new BuildClient())
                {
                    foreach (IWeapon weapon in this.Weapons)
                    {
                        if (!weapon.AreStatsLoaded(statsToLoad))
                        {
                            // Assumes every weapon is a DbWeapon; any other type throws here.
                            WeaponStatBundleDto bundle = client.GetWeaponStat(this.BuildIdentifier, weapon.Hash.ToString());
                            (weapon as DbWeapon).LoadStatsFromDatabase(bundle);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure ends the loop, and only the weapons loaded before it keep their new
                // stats; the exception is not rethrown.
                Log.Log__Exception(ex, "Unhandled exception while retrieving stats from the database.");
            }
        }
        #endregion // IStreamableObject Methods
    } // SingleBuildWeaponCollection
}
