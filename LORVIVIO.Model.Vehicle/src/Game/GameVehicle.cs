using System.Collections.Generic;
using System.Diagnostics;

namespace LORVIVIO.Model.Vehicle.Game
{
    /// <summary>
    /// Vehicle information as defined in the game data.
    /// </summary>
    [DebuggerDisplay("Name = {Name}, Model = {ModelName}")]
    public class GameVehicle
    {
        #region constructor

        public GameVehicle()
        {
        }
        #endregion

        #region Properties
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        public string ModelName
        {
            get
            {
                return _modelName;
            }
            set
            {
                _modelName = value;
            }
        }

        public string TextureDictionary
        {
            get
            {
                return _textureDictionary;
            }
            set
            {
                _textureDictionary = value;
            }
        }

        public string RoofClipDictionary
        {
            get
            {
                return _roofClipDictionary;
            }
            set
            {
                _roofClipDictionary = value;
            }
        }

        /// <summary>
        /// Variation used by this vehicle; keeps the reference counts of the
        /// variation and its kits up to date.
        /// </summary>
        public GameVehicleVariation Variation
        {
            get
            {
                return _variation;
            }
            set
            {
                // The old variation's counts are released before the new one's are taken.
                // Reassigning the same variation therefore leaves its counts unchanged.
                if (_variation != null)
                {
                    _variation.ReferenceCount -= 1;
                    // Kit counts are adjusted from the variation's kits as they stand now.
                    // Changing a variation's kits while vehicles hold it would leave the counts
                    // unbalanced.
                    foreach (KeyValuePair<string, GameVehicleKit> kit in _variation.Kits)
                    {
                        if (kit.Value != null)
                        {
                            kit.Value.ReferenceCount -= 1;
                        }
                    }
                }

                _variation = value;
                if (_variation != null)
                {
                    _variation.ReferenceCount += 1;
                    foreach (KeyValuePair<string, GameVehicleKit> kit in _variation.Kits)
                    {
                        if (kit.Value != null)
                        {
                            kit.Value.ReferenceCount += 1;
                        }
                    }
                }
            }
        }
        #endregion

        #region member data
        /// <summary>
        /// Vehicle Name
        /// </summary>
        private string _name;

        /// <summary>
        /// name of the model for this vehicle
        /// </summary>
        private string _modelName;

        /// <summary>
        /// name of the texture dictionary for this vehicle
        /// </summary>
        private string _textureDictionary;

        /// <summary>
        /// name of the roof clip dictionary
        /// </summary>
        private string _roofClipDictionary;

        /// <summary>
        /// variation information
        /// </summary>
        private GameVehicleVariation _variation;

        #endregion
    } // GameVehicle
}
