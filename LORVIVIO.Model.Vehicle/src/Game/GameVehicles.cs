using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using LORVIVIO.Configuration;
using LORVIVIO.Base.ConfigParser;
using LORVIVIO.Metadata.Data;
using LORVIVIO.Metadata.Model;
using LORVIVIO.Metadata.Parser;
using LORVIVIO.Model.Common;
using ILevel = LORVIVIO.Model.Common.ILevel;

namespace LORVIVIO.Model.Vehicle.Game
{
    /// <summary>
    /// Class that encapsulates all metadata related to vehicles.
    /// </summary>
    public class GameVehicles
    {
        #region Constants
        /// <summary>
        /// The relative path to the vehicles.meta file from the common folder.
        /// </summary>
        private const string vehicleFilename = @"data\levels\{0}\vehicles.meta";

        /// <summary>
        /// The relative path to the carvariation.meta file from the assets export folder.
        /// </summary>
        private const string variationFilename = @"data\carvariations.pso.meta";

        /// <summary>
        /// The relative path to the vehiclemodelsets.meta file from the common folder.
        /// </summary>
        private const string modelSetFilename = @"data\ai\vehiclemodelsets.meta";

        /// <summary>
        /// The relative path to the carcols.pso.meta file from the assets export folder.
        /// </summary>
        private const string carcolsFilename = @"data\carcols.pso.meta";
        #endregion // Constants

        #region Private Members
        /// <summary>
        /// A private list of all the vehicle objects that make up the game vehicle class.
        /// </summary>
        private List<GameVehicle> _vehicles;

        /// <summary>
        /// Null when carcols.pso.meta is missing.
        /// </summary>
        private List<GameVehicleKit> _vehicleKits;

        /// <summary>
        /// Null when carvariations.pso.meta is missing.
        /// </summary>
        private List<GameVehicleVariation> _vehicleVariations;

        /// <summary>
        /// A private list of all the texture dictionaries contained in the game vehicle pack.
        /// </summary>
        private List<string> _textureDictionaries;

        /// <summary>
        /// The private field for the
        /// <see cref="ModelSets"/> property.
        /// </summary>
        private Dictionary<string, List<String>> _modelSets;

        /// <summary>
        /// Null when carcols.pso.meta is missing; filled by the carcols pass together with the
        /// kits.
        /// </summary>
        private List<string> _wheelModels;
        #endregion // Private Members

        #region Constructor(s)
        /// <summary>
        /// Constructor, this request the meta information for all the game vehicles in the
        /// following meta files located in the project assets.
        /// 
        /// data/levels/{0}/vehicles.meta
        /// </summary>
        public GameVehicles(IBranch branch, ILevel level, StructureDictionary structures)
        {
            // Set here so Vehicles is never null even when vehicles.meta is missing; the other
            // lists stay null when their file is missing.
            this._vehicles = new List<GameVehicle>();

            // Order matters: carcols fills the kit list that variations look kits up in, and
            // variations must exist before vehicles look theirs up by model name. Reordering
            // leaves those links null.
            this.ParseCarColsMetadata(branch, structures);
            this.ParseVariationMetadata(branch, structures);
            this.ParseVehicleMetadata(branch, level, structures);
            this.ParseModelSetMetadata(branch, structures);
        }
        #endregion // Constructor(s)

        #region Properties
        public List<GameVehicleVariation> VehicleVariations
        {
            get { return this._vehicleVariations; }
        }
        
        public List<GameVehicleKit> VehicleKits
        {
            get { return this._vehicleKits; }
        }

        /// <summary>
        /// A list of all the vehicle objects that make up the game vehicle class.
        /// </summary>
        public List<GameVehicle> Vehicles
        {
            get { return this._vehicles; }
        }

        public List<string> WheelModels
        {
            get { return this._wheelModels; }
        }

        /// <summary>
        /// A list of all the texture dictionaries contained in the game vehicle pack.
        /// </summary>
        public List<string> TextureDictionaries
        {
            get { return this._textureDictionaries; }
        }

        /// <summary>
        /// A dictionary of all the vehicle model sets, keyed by set name,
        /// giving the model names in each set.
        /// </summary>
        public Dictionary<string, List<String>> ModelSets
        {
            get { return this._modelSets; }
        }
        #endregion // Properties
        
        #region Public Methods
        /// <summary>
        /// Return all vehicles that match the specified name
        /// </summary>
        /// <param name="gameName"></param>
        /// <returns></returns>
        public IEnumerable<GameVehicle> GetVehiclesWithGameName(string gameName)
        {
            foreach (GameVehicle vehicle in this._vehicles)
            {
                // Ordinal, case-sensitive match; stored names are lowercased, so the caller must
                // pass a lowercase name.
                if (String.CompareOrdinal(vehicle.Name, gameName) == 0)
                {
                    yield return vehicle;
                }
            }
        }

        #endregion // Public Methods

        #region Private Methods
        /// <param name="branch"></param>
        /// <param name="structures"></param>
        private void ParseCarColsMetadata(IBranch branch, StructureDictionary structures)
        {
            string targetPath = Path.Combine(branch.Export, carcolsFilename);

            // If the file doesnt' exist don't attempt to parse it
            if (!File.Exists(targetPath))
            {
                return;
            }

            // Grab all the tunables that are vehicle kits.
            MetaFile carCols = new MetaFile(targetPath, structures, branch);
            // Indexing throws if the structure dictionary lacks any of these definitions, even
            // though a missing file is skipped quietly.
            Structure vehicleKitStructure = structures["CVehicleKit"];
            Structure visibleModsStructure = structures["CVehicleModVisible"];
            Structure linkedModsStructure = structures["CVehicleModLink"];
            List<StructureTunable> vehicleKits = new List<StructureTunable>();

            foreach (StructureTunable tunable in carCols.AllMembers.OfType<StructureTunable>())
            {
                StructMember definition = tunable.Definition as StructMember;
                // IsA also accepts structures derived from the kit structure, so derived kit types
                // are collected too.
                if (definition != null && definition.Definition != null && definition.Definition.IsA(vehicleKitStructure))
                {
                    vehicleKits.Add(tunable);
                }
            }

            // Create vehicle kits for all the found tunables
            this._vehicleKits = new List<GameVehicleKit>(vehicleKits.Count);

            foreach (StructureTunable vehicleKit in vehicleKits)
            {
                GameVehicleKit newVehicleKit = new GameVehicleKit();

                foreach (StringTunable name in vehicleKit.Values.OfType<StringTunable>())
                {
                    // When several "kitName" strings exist, the last one wins.
                    if (String.Compare(name.Name, "kitName", true) == 0)
                    {
                        newVehicleKit.Name = name.Value.ToLower();
                    } // End of check for the kit name
                } // End of LOOP for all the tunables for this vehicle kit

                // Grab all the array items that contain our model names we need to track
                foreach (ArrayTunable arrayTunable in vehicleKit.Values.OfType<ArrayTunable>())
                {
                    // Both visible and linked mod arrays feed the same model list; each entry
                    // contributes at most one model name.
                    if (String.Compare(arrayTunable.Name, "visibleMods", true) == 0 || String.Compare(arrayTunable.Name, "linkMods", true) == 0)
                    {
                        foreach (StructureTunable structTunable in arrayTunable.Items.OfType<StructureTunable>())
                        {
                            StructMember definition = structTunable.Definition as StructMember;
                            if (definition != null && definition.Definition != null)
                            {
                                if (definition.Definition.IsA(visibleModsStructure) || definition.Definition.IsA(linkedModsStructure))
                                {
                                    foreach (StringTunable itemTunable in structTunable.Values.OfType<StringTunable>())
                                    {
                                        if (String.Compare(itemTunable.Name, "modelName", true) == 0)
                                        {
                                            newVehicleKit.AddModel(itemTunable.Value.ToLower());
                                            break;
                                        }
                                    } // End of LOOP for all the tunables for this structure tunable.
                                } // End of found correct model for this structure
                            } // End of we have found the definition
                        } // End of LOOP for all of the structs we have found this tunable
                    } // End of check to see if this is the correct name
                } // End of LOOP for all the array tunables associated with this vehicle kit.

                // Add the completed gamevehiclekit
                this._vehicleKits.Add(newVehicleKit);
            } // End of LOOP for all the vehicle kit tunables

            // Also parse the vehicle wheel models used in the game
            Structure vehicleWheels = structures["CVehicleWheel"];
            List<StructureTunable> wheelTypes = new List<StructureTunable>();
            foreach (StructureTunable tunable in carCols.AllMembers.OfType<StructureTunable>())
            {
                StructMember definition = tunable.Definition as StructMember;
                if (definition != null && definition.Definition != null && definition.Definition.IsA(vehicleWheels))
                {
                    wheelTypes.Add(tunable);
                }
            }

            this._wheelModels = new List<string>(wheelTypes.Count);

            // Collect the wheel model names for all the found tunables
            foreach (StructureTunable wheelModel in wheelTypes)
            {
                foreach (StringTunable strTunable in wheelModel.Values.OfType<StringTunable>())
                {
                    if (String.Compare(strTunable.Name, "wheelName", true) == 0)
                    {
                        // Both the wheel name and its variation name go into the same flat list,
                        // so one wheel structure can add two entries and duplicates are kept.
                        this._wheelModels.Add(strTunable.Value.ToLower());
                    }
                    else if (String.Compare(strTunable.Name, "wheelVariation", true) == 0)
                    {
                        this._wheelModels.Add(strTunable.Value.ToLower());
                    }
                }
            }
        }

        /// <param name="branch"></param>
        /// <param name="structures"></param>
        private void ParseVariationMetadata(IBranch branch, StructureDictionary structures)
        {
            string targetPath = Path.Combine(branch.Export, variationFilename);

            // If the file doesnt' exist don't attempt to parse it
            if (!File.Exists(targetPath))
            {
                return;
            }

            // Grab all the tunables that are vehicle variations.
            MetaFile variations = new MetaFile(targetPath, structures, branch);
            Structure variationStructure = structures["CVehicleVariationData"];
            List<StructureTunable> variationData = new List<StructureTunable>();

            foreach (StructureTunable tunable in variations.AllMembers.OfType<StructureTunable>())
            {
                StructMember definition = tunable.Definition as StructMember;
                if (definition != null && definition.Definition != null && definition.Definition.IsA(variationStructure))
                {
                    variationData.Add(tunable);
                }
            }

            this._vehicleVariations = new List<GameVehicleVariation>(variationData.Count);

            // Now go though all the variations found and add them to the list
            foreach (StructureTunable variationStuct in variationData)
            {
                GameVehicleVariation newVariation = new GameVehicleVariation();

                foreach (StringTunable strTunable in variationStuct.Values.OfType<StringTunable>())
                {
                    if (String.Compare(strTunable.Name, "modelName", true) == 0)
                    {
                        // A variation with no model name value keeps null rather than throwing on
                        // ToLower.
                        if (strTunable.Value != null)
                        {
                            newVariation.ModelName = strTunable.Value.ToLower();
                        }
                        else
                        {
                            newVariation.ModelName = strTunable.Value;
                        }
                    }
                } // End of LOOP for all the tunables for this vehicle

                foreach (ArrayTunable arrayTunable in variationStuct.Values.OfType<ArrayTunable>())
                {
                    if (String.Compare(arrayTunable.Name, "kits", true) == 0)
                    {
                        foreach (StringTunable kitTunable in arrayTunable.Items.OfType<StringTunable>())
                        {
                            GameVehicleKit targetKit = null;
                            // Null when carcols.pso.meta was missing, in which case every kit is
                            // added with a null kit object.
                            if (this._vehicleKits != null)
                            {
                                // Kit names were lowercased when the kits were read, so the lookup
                                // lowercases too; a kit name with no matching kit is still
                                // recorded, paired with a null kit.
                                targetKit = this._vehicleKits.Where(k => k.Name == kitTunable.Value.ToLower()).FirstOrDefault();
                            }
                            newVariation.AddVehicleKit(kitTunable.Value.ToLower(), targetKit);
                        }

                        // Only the first array named "kits" is read; any later one is ignored.
                        break;
                    }
                }

                // Add the completed variation
                this._vehicleVariations.Add(newVariation);
            } // End of LOOP for all the variation items
        }

        /// <param name="branch"></param>
        /// <param name="level"></param>
        /// <param name="structures"></param>
        private void ParseVehicleMetadata(IBranch branch, ILevel level, StructureDictionary structures)
        {
            String targetPath = Path.Combine(branch.Common, String.Format(vehicleFilename, level.Name));

            // If the file doesnt' exist don't attempt to parse it
            if (!File.Exists(targetPath))
            {
                return;
            }
            
            // Grab all the tunables that are vehicles or TXD relationships 
            MetaFile vehicles = new MetaFile(targetPath, structures, branch);
            Structure vehicleStructure = structures["CVehicleModelInfo::InitData"];
            Structure TXDStructure = structures["CTxdRelationship"];
            List<StructureTunable> vehicleData = new List<StructureTunable>();
            List<StructureTunable> TXDData = new List<StructureTunable>();

            foreach (StructureTunable tunable in vehicles.AllMembers.OfType<StructureTunable>())
            {
                StructMember definition = tunable.Definition as StructMember;
                if (definition != null && definition.Definition != null)
                {
                    // Not exclusive: a structure that is both kinds lands in both lists.
                    if (definition.Definition.IsA(vehicleStructure))
                        vehicleData.Add(tunable);
                    if (definition.Definition.IsA(TXDStructure))
                        TXDData.Add(tunable);
                }
            }

            this._vehicles = new List<GameVehicle>(vehicleData.Count);

            // Now go though all the game vehicles found and add them to the list
            {
                List<String> packVehicles = new List<String>();
                foreach (StructureTunable vehicle in vehicleData)
                {
                    GameVehicle newVehicle = new GameVehicle();
                    foreach (StringTunable strTunable in vehicle.Values.OfType<StringTunable>())
                    {
                        if (String.Compare(strTunable.Name, "modelName", true) == 0)
                        {
                            newVehicle.ModelName = strTunable.Value.ToLower();
                        }
                        else if (String.Compare(strTunable.Name, "gameName", true) == 0)
                        {
                            newVehicle.Name = strTunable.Value.ToLower();
                        }
                        else if (String.Compare(strTunable.Name, "txdName", true) == 0)
                        {
                            newVehicle.TextureDictionary = strTunable.Value.ToLower();
                            // Records vehicle texture dictionaries so the relationship pass below
                            // can leave them out of TextureDictionaries.
                            packVehicles.Add(newVehicle.TextureDictionary);
                        }
                        else if (String.Compare(strTunable.Name, "animConvRoofDictName", true) == 0)
                        {
                            // The literal text "null" marks no roof clip dictionary; the
                            // comparison is case-sensitive, so "NULL" is kept as a name.
                            if (strTunable.Value != "null")
                            {
                                newVehicle.RoofClipDictionary = strTunable.Value.ToLower();
                            }
                        }
                    } // End of LOOP for all the tunables for this vehicle

                    // Null when carvariations.pso.meta was missing; the vehicle then keeps no
                    // variation.
                    if (this._vehicleVariations != null)
                    {
                        // Links by exact, case-sensitive model name; both sides were lowercased on
                        // read, or the variation name may be null. Duplicate model names resolve
                        // to the first variation.
                        newVehicle.Variation = this._vehicleVariations.Where(v => v.ModelName == newVehicle.ModelName).FirstOrDefault();
                    }

                    // Add the completed gameVehicle
                    this._vehicles.Add(newVehicle);
                } // End of LOOP for all the vehicle items

                // Now fill in the texture dictionary vars
                this._textureDictionaries = new List<String>();
                foreach (StructureTunable tunable in TXDData)
                {
                    foreach (StringTunable strTunable in tunable.Values.OfType<StringTunable>())
                    {
                        // Reset per string so that only "parent" and "child" members yield a name.
                        String txdName = null;
                        if (String.Compare(strTunable.Name, "parent", true) == 0)
                        {
                            txdName = strTunable.Value.ToLower();
                        }
                        else if (String.Compare(strTunable.Name, "child", true) == 0)
                        {
                            txdName = strTunable.Value.ToLower();
                        }

                        if (txdName != null)
                        {
                            // Keeps each name once and drops those already used as a vehicle
                            // txdName. For example, parent "vehshare" and child "adder" where
                            // adder is a vehicle's txd add only "vehshare".
                            if ((!this._textureDictionaries.Contains(txdName)) &&
                                (!packVehicles.Contains(txdName)))
                            {
                                this._textureDictionaries.Add(txdName);
                            }
                        }
                    }
                } // End of LOOP for all the txd relationships
            }
        } // End of ParseVehicleMetadata

        /// <param name="branch"></param>
        /// <param name="structures"></param>
        private void ParseModelSetMetadata(IBranch branch, StructureDictionary structures)
        {
            String targetPath = Path.Combine(branch.Common, modelSetFilename);

            // If the file doesnt' exist don't attempt to parse it
            if (!File.Exists(targetPath))
            {
                return;
            }
            
            // Grab all the tunables that are ambient model sets
            MetaFile modelSetFile = new MetaFile(targetPath, structures, branch);
            Structure modelSetDef = structures["CAmbientModelSet"];
            List<StructureTunable> modelSets = new List<StructureTunable>();

            foreach (StructureTunable tunable in modelSetFile.AllMembers.OfType<StructureTunable>())
            {
                StructMember definition = tunable.Definition as StructMember;
                if (definition != null && definition.Definition != null && definition.Definition.IsA(modelSetDef))
                {
                    modelSets.Add(tunable);
                }
            }

            this._modelSets = new Dictionary<String, List<String>>();
            foreach (StructureTunable tunable in modelSets)
            {
                String name = null;
                foreach (StringTunable strTunable in tunable.Values.OfType<StringTunable>())
                {
                    if (String.Compare(strTunable.Name, "Name", true) == 0)
                    {
                        // Set names keep their case, unlike the model names inside them.
                        name = strTunable.Value;
                        break;
                    }
                }

                List<String> models = new List<String>();
                foreach (ArrayTunable arrayTunable in tunable.Values.OfType<ArrayTunable>())
                {
                    if (String.Compare(arrayTunable.Name, "Models", true) == 0)
                    {
                        foreach (StructureTunable structTunable in arrayTunable.Items.OfType<StructureTunable>())
                        {
                            foreach (StringTunable strTunable in structTunable.Values.OfType<StringTunable>())
                            {
                                if (String.Compare(strTunable.Name, "Name", true) == 0)
                                {
                                    models.Add(strTunable.Value.ToLower());
                                    // Only the first "Name" in each model entry is taken.
                                    break;
                                }
                            }
                        }

                        // Only the first array named "Models" is read.
                        break;
                    }
                }

                // A set with no "Name" member gives a null key, and two sets with the same name
                // make Add throw, ending construction.
                this._modelSets.Add(name, models);
            } // End of LOOP for all the found model sets.
        }
        #endregion // Private Methods
    } // End of GameVehicles Class

    [DebuggerDisplay("Model = {ModelName}, Kit Count = {_kits.Count}")]
    public class GameVehicleVariation
    {
        #region Private Members
        private string _modelName;

        /// <summary>
        /// Keyed by lowercased kit name; a value may be null when no matching kit was found.
        /// </summary>
        private readonly Dictionary<string, GameVehicleKit> _kits;

        private int _referenceCount;
        #endregion // Private Members

        #region Properties
        public string ModelName
        {
            get { return this._modelName; }
            set { this._modelName = value; }
        }

        /// <summary>
        /// Yields pairs one by one, so callers cannot change the dictionary through this.
        /// </summary>
        public IEnumerable<KeyValuePair<string, GameVehicleKit>> Kits
        {
            get
            {
                foreach (KeyValuePair<string, GameVehicleKit> kit in this._kits)
                {
                    yield return kit;
                }
            }
        }

        public int ReferenceCount
        {
            get { return this._referenceCount; }
            set { this._referenceCount = value; }
        }
        #endregion // Properties

        #region Constructor
        public GameVehicleVariation()
        {
            this._kits = new Dictionary<string, GameVehicleKit>();
        }
        #endregion // Constructor

        #region Public Methods
        /// <param name="name"></param>
        /// <param name="kit"></param>
        public void AddVehicleKit(String name, GameVehicleKit kit)
        {
            // The first kit added under a name is kept; later duplicates, including ones with a
            // resolved kit, are ignored.
            if (!this._kits.ContainsKey(name))
            {
                this._kits.Add(name, kit);
            }
        }
        #endregion // Public Methods
    }
} // End of LORVIVIO.Model.Vehicle.Game namespace
