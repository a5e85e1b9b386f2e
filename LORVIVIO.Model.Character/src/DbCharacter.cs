/*
 * Fills a character's statistics from a per-build database bundle rather than from local export
 * files. LoadStatsInternal reads the build identifier from the parent collection, fetches the
 * bundle for this character's hash through a BuildClient, and passes it to LoadStatsFromDatabase.
 * That method overwrites the counts, shaders, asset children and per-platform sizes in one pass.
 * SingleBuildCharacterCollection also calls LoadStatsFromDatabase directly to fill many characters
 * with a single client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Base.Logging;
using LORVIVIO.Model.Common;
using LORVIVIO.Statistics.Client.ServiceClients;
using LORVIVIO.Platform;
using LORVIVIO.Model.Asset;


namespace LORVIVIO.Model.Character
{
    public class DbCharacter : Character
    {
        #region Constructor(s)
        
        /// <summary>
        /// Initialises a new instance of the LORVIVIO.Model.Character.DbCharacter class.
        /// </summary>
        public DbCharacter(string name, CharacterCategory category, ICharacterCollection parentCollection)
            : base(name, category, parentCollection)
        {
        }
		
		#endregion // Constructor(s)
		
		#region Private Methods

        /// <summary>
        /// Loads the actual character data for this character asset
        /// </summary>
        protected override void LoadStatsInternal(IEnumerable<StreamableStat> statsToLoad)
        {            
            // The cast runs before the try block, so a parent of any other collection type throws
            // here instead of being logged.
            SingleBuildCharacterCollection characters = (SingleBuildCharacterCollection)this.ParentCollection;
            // The whole bundle is applied even if only some of the requested stats were missing.
            if (!this.AreStatsLoaded(statsToLoad))
            {
                try
                {
                    // The using block disposes the client even when the request throws.
                    using (BuildClient client = new BuildClient())
                    {
                        // Get the character out of the database based on the build identifier passed through.
                        LORVIVIO.Statistics.Common.Dto.GameAssets.Bundles.CharacterStatBundleDto bundle = client.GetCharacterStat(characters.BuildIdentifier, this.Hash.ToString());
                        this.LoadStatsFromDatabase(bundle);
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while fetching or applying the bundle is logged and not
                    // rethrown. Fields assigned before the failure keep their new values.
                    Log.Log__Exception(ex, "Unhandled exception while retrieving weapon stats.");
                }
            }
        }

        #endregion // Private Methods

        #region Public Methods

        /// <summary>
        /// Loads the actual character data from the database bundle
        /// </summary>
        internal void LoadStatsFromDatabase(LORVIVIO.Statistics.Common.Dto.GameAssets.Bundles.CharacterStatBundleDto bundle)
        {
            this.PolyCount = bundle.PolyCount;
            this.CollisionCount = bundle.CollisionCount;
            this.BoneCount = bundle.BoneCount;
            this.ClothCount = bundle.ClothCount;
            this.ClothPolyCount = bundle.ClothPolyCount;

            // One shader per shader bundle, sorted so the array order does not depend on the order
            // the database returned them in.
            List<IShader> shaders = new List<IShader>();
            foreach (LORVIVIO.Statistics.Common.Dto.GameAssets.Bundles.ShaderStatBundleDto shaderBundle in bundle.ShaderStats)
            {
                shaders.Add(new LORVIVIO.Model.Asset.Shader(shaderBundle));
            }
            shaders.Sort();
            this.Shaders = shaders.ToArray();

            // Reset all the children to the textures
            this.AssetChildren.Clear();
            // Clearing before re-adding keeps repeated loads from piling up duplicate children.
            this.AssetChildren.AddRange(this.Textures);

            #region Character Platform Stats
            // Replaces any earlier platform map. Dictionary.Add throws if the bundle lists the
            // same platform twice, and the caller's try block then logs that exception.
            this.PlatformStats = new Dictionary<LORVIVIO.Platform.Platform, ICharacterPlatformStat>();
            foreach (LORVIVIO.Statistics.Common.Dto.GameAssets.Bundles.CharacterPlatformStatBundleDto platformBundle in bundle.CharacterPlatformStats)
            {
                LORVIVIO.Platform.Platform platform = platformBundle.Platform.Value;
                CharacterPlatformStat platformStat = new CharacterPlatformStat(platform, platformBundle.PhysicalSize, platformBundle.VirtualSize);
                this.PlatformStats.Add(platform, platformStat);
            }
            #endregion
        }
        #endregion

    } // DbCharacter

} // LORVIVIO.Model.Character
