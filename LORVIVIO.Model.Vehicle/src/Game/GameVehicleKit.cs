using System.Collections.Generic;
using System.Diagnostics;

namespace LORVIVIO.Model.Vehicle.Game
{
    /// <summary>
    /// A vehicle kit and the models it contains.
    /// </summary>
    [DebuggerDisplay("Name = {Name}, Model Count = {_modelNames.Count}")]
    public class GameVehicleKit
    {
        #region constructor
        /// <summary>
        /// The list is created here so that AddModel and ModelNames never see null.
        /// </summary>
        public GameVehicleKit()
        {
            _modelNames = new List<string>();
        }

        #endregion

        #region properties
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

        public IEnumerable<string> ModelNames
        {
            get
            {
                // Model names are yielded one by one, so callers cannot cast the result back to
                // the list and change it.
                foreach (var modelName in _modelNames)
                {
                    yield return modelName;
                }
            }
        }

        /// <summary>
        /// Kept up to date by GameVehicle.Variation. This class does no counting of its own and
        /// does not stop the value going negative.
        /// </summary>
        public int ReferenceCount
        {
            get
            {
                return _referenceCount;
            }
            set
            {
                _referenceCount = value;
            }
        }

        #endregion

        #region member data
        /// <summary>
        /// kit name
        /// </summary>
        string _name;

        /// <summary>
        /// list of model names that the kit has.
        /// </summary>
        List<string> _modelNames;

        /// <summary>
        /// count of vehicle variations referencing this kit.
        /// </summary>
        int _referenceCount;
        #endregion

        #region member functions
        /// <summary>
        /// add a new model to the list of model names
        /// </summary>
        /// <param name="modelName"></param>
        public void AddModel(string modelName)
        {
            // Duplicate model names are ignored, and the first-added order is kept. The Contains
            // check is a linear scan.
            if (!_modelNames.Contains(modelName))
            {
                _modelNames.Add(modelName);
            }            
        }
        #endregion
    }
}
