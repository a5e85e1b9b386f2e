using System.Data;

namespace LORVIVIO.UniversalLog.ViewModel
{
    /// <summary>
    /// View model for a error component in the universal log.
    /// </summary>
    public class ErrorViewModel : UniversalLogComponentViewModel
    {

        #region Constructors

        /// <summary>
        /// Initialises class using given row.
        /// </summary>
        public ErrorViewModel(DataRow row)
            : base(row)
        {
        }

        #endregion // Constructors

        #region Overrides

        /// <summary>
        /// The component type
        /// </summary>
        public override UniversalLogComponentTypes ComponentType
        {
            // SortAndFilterComponents uses this value to decide whether ShowErrors hides the
            // entry.
            get { return UniversalLogComponentTypes.Error; }
        }
        #endregion // Overrides
    }
}
