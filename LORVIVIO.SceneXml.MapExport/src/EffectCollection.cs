using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging;

namespace LORVIVIO.SceneXml.MapExport
{
    /// <summary>
    /// Table from effect name to asset name and trigger type, loaded from a whitespace-separated
    /// text file. Effect keys are stored in upper case.
    /// </summary>
    public class EffectCollection
    {
        #region Enumerations

        /// <summary>
        /// Unknown is -1, so AMBIENT is 0 and each later member counts up by one from there.
        /// </summary>
        public enum PtfxTriggerType
        {
            Unknown = -1,
            AMBIENT,
            COLLISION,
            SHOT,
            BREAK,
            DESTROY,
            ANIM,
            RAYFIRE,
            INWATER,
        };

        #endregion

        #region Member Data

        /// <summary>
        /// Dictionary which holds a mapping of effect to a corresponding game data name.
        /// </summary>
        private Dictionary<string, string> ms_PtfxAssetNames = new Dictionary<string, string>();
        private Dictionary<string, PtfxTriggerType> ms_PtfxTriggerTypes = new Dictionary<string, PtfxTriggerType>();

        #endregion // Member Data

        #region Constructor(s)

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="branch"></param>
        public EffectCollection( IBranch branch = null )
        {
            // With no branch given, the project's default branch is used.
            if ( branch == null )
            {
                IConfig config = ConfigFactory.CreateConfig();
                branch = config.Project.DefaultBranch;
            }

            // Load in the ptfx list - first try the title update data, then fall back to the common data.
            string titleUpdatePath = Path.Combine( branch.Project.Config.CoreProject.RootDirectory, 
                "titleupdate", branch.Name, "common", "data", "effects", "entityfx.dat" );
            // Falls back to the branch's common data only when the title-update file is missing
            // and the core project has this branch.
            if ( !File.Exists( titleUpdatePath ) && branch.Project.Config.CoreProject.Branches.ContainsKey( branch.Name ) )
            {
                titleUpdatePath = Path.Combine( branch.Project.Config.CoreProject.Branches[branch.Name].Common, "data", "effects", "entityfx.dat" );
            }
            Reload( titleUpdatePath );
        }

        #endregion // Constructor(s)

        #region Public Functions

        /// <summary>
        /// Get the actual asset name for an effect (ie. dyn_barrel_trash_fire => fire_bin_a )
        /// Returns empty string when no asset exists.  Case insensitive.
        /// </summary>
        /// <param name="effect"></param>
        /// <returns></returns>
        public String GetAssetNameForEffect( String effect )
        {
            // Keys are stored upper-cased, so the input is upper-cased to make the lookup
            // case-insensitive.
            effect = effect.ToUpper();

            if ( ms_PtfxAssetNames.ContainsKey( effect ) )
                return ms_PtfxAssetNames[effect];

            return String.Empty;
        }

        /// <summary>
        /// Get the trigger type for an effect.
        /// Logs an error and returns Unknown when no trigger type exists.  Case insensitive.
        /// </summary>
        /// <param name="effect"></param>
        /// <param name="archetypeName"></param>
        /// <param name="sceneName"></param>
        /// <returns></returns>
        public PtfxTriggerType GetAssetTriggerTypeForEffect( String effect, String archetypeName, String sceneName )
        {
            // Effects whose name prefix matched no trigger were never added, so they reach this
            // error path even though they have an asset.
            if ( ms_PtfxTriggerTypes.ContainsKey( effect.ToUpper() ) )
                return ms_PtfxTriggerTypes[effect.ToUpper()];

            Log.StaticLog.Error( "PTFX Trigger for '{0}' attached to object '{1}' in '{2}' was not found.", effect, archetypeName, sceneName );

            return PtfxTriggerType.Unknown;
        }

        /// <summary>
        /// Get the effects for an asset (ie. dyn_barrel_trash_fire => fire_bin_a ).
        /// Returns empty array when no effects exist.  Case sensitive.
        /// </summary>
        /// <param name="assetName"></param>
        /// <returns></returns>
        public String[] GetEffectsForAssetName( String assetName )
        {
            // Compares against the stored asset names exactly, so this lookup is case-sensitive,
            // and the effect names it returns are upper-cased.
            return ms_PtfxAssetNames.Where( kvp => kvp.Value == assetName ).Select( kvp => kvp.Key ).ToArray();
        }

        /// <summary>
        /// Get the trigger type for a given effect.
        /// </summary>
        /// <param name="effectName"></param>
        /// <returns></returns>
        public PtfxTriggerType GetTriggerForAssetName( String effectName )
        {
            // Only the first three characters decide the trigger. Callers pass the name already
            // upper-cased, and the check is case-sensitive.
            if ( effectName.StartsWith( "AMB" ) ) return PtfxTriggerType.AMBIENT;
            else if ( effectName.StartsWith( "COL" ) ) return PtfxTriggerType.COLLISION;
            else if ( effectName.StartsWith( "SHT" ) ) return PtfxTriggerType.SHOT;
            else if ( effectName.StartsWith( "BRK" ) ) return PtfxTriggerType.BREAK;
            else if ( effectName.StartsWith( "DST" ) ) return PtfxTriggerType.DESTROY;
            else if ( effectName.StartsWith( "ANM" ) ) return PtfxTriggerType.ANIM;
            else if ( effectName.StartsWith( "RAY" ) ) return PtfxTriggerType.RAYFIRE;
            else if ( effectName.StartsWith( "WTR" ) ) return PtfxTriggerType.INWATER;

            Log.Log__Warning( "PTFX Trigger Index for '{0}' could not be set.", effectName );

            return PtfxTriggerType.Unknown;
        }

        /// <summary>
        /// Reload from a file.
        /// </summary>
        /// <param name="filename"></param>
        public void Reload( String filename )
        {
            // Remove the existing elements in the dictionary.
            ms_PtfxAssetNames.Clear();
            // Clears both tables before the file check, so a missing file leaves the collection
            // empty rather than keeping stale data.
            ms_PtfxTriggerTypes.Clear();

            if (!File.Exists(filename))
            {
                Log.Log__Warning("Material collection file '{0}' does not exist, no PTFX Asset Names or trigger types could be loaded.", filename);
                return;
            }

            // Open the file and populate the dictionary using the data.
            using ( TextReader reader = new StreamReader( filename ) )
            {
                String line = String.Empty;
                while ( null != ( line = reader.ReadLine() ) )
                {
                    if ( String.IsNullOrEmpty( line ) || line.StartsWith( "#" ) )
                        continue;

                    char[] separators = { ' ', '\t' };
                    // Splits into at most three parts on spaces or tabs: the effect, the asset,
                    // and the rest of the line, which is ignored. A line with a single token is
                    // skipped.
                    String[] components = line.Split( separators, 3, StringSplitOptions.RemoveEmptyEntries );
                    if ( components.Length > 1 )
                    {
                        // Some PTFX interface names are duplicated but use different cases; ignore said interfaces.
                        string sANSIEffect = components[0].ToUpper();
                        // The first entry wins. A later line whose name differs only in case is
                        // logged and dropped.
                        if ( ms_PtfxAssetNames.ContainsKey( sANSIEffect ) )
                        {
                            Log.Log__Error( "{0} contains double entry for \"{1}\"!", filename, sANSIEffect );
                            continue;
                        }

                        ms_PtfxAssetNames.Add( sANSIEffect, components[1] );

                        PtfxTriggerType type = GetTriggerForAssetName( sANSIEffect );
                        if ( type != PtfxTriggerType.Unknown )
                        {
                            ms_PtfxTriggerTypes.Add( sANSIEffect, type );
                        }
                    }
                }
            }
        }

        #endregion // Public Functions
    }
}
