/*
 * Shared model and dictionary data that weapons, ammo and components point to. ReferenceCount
 * gathers uses from all three paths in GameWeapon.
 */
using System.Diagnostics;

namespace LORVIVIO.Model.Weapon.Game
{
    [DebuggerDisplay("Model = {Model}")]
    public class GameWeaponArchetype
    {
        #region Properties

        public string Model
        {
            get
            {
                return (_model);
            }
            set
            {
                _model = value;
            }
        }

        public string TextureDictionaryName
        {
            get
            {
                return (_textureDictionaryName);
            }
            set
            {
                _textureDictionaryName = value;
            }
        }

        public string EffectsDictionaryName
        {
            get
            {
                return (_effectsDictionaryName);
            }
            set
            {
                _effectsDictionaryName = value;
            }
        }

        /// <summary>
        /// For example, take one weapon with archetype A, ammo whose archetype is A, and one
        /// component whose archetype is A. That gives A a ReferenceCount of 3. Swapping the
        /// weapon's archetype away lowers it to 2.
        /// </summary>
        public int ReferenceCount
        {
            get
            {
                return (_referenceCount);
            }
            set
            {
                _referenceCount = value;
            }
        }

        #endregion // Properties

        #region Member Data

        private string _model;
        private string _textureDictionaryName;
        private string _effectsDictionaryName;
        private int _referenceCount;

        #endregion // Member Data
    } // GameWeaponArchetype
} // LORVIVIO.Model.Weapon.Game
