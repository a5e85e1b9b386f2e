/*
 * Builds a log entry view model from a data row; it differs from its base only by reporting the
 * DebugMessage component type.
 */
using System.Data;

namespace LORVIVIO.UniversalLog.ViewModel
{
    public class DebugMessageViewModel : UniversalLogComponentViewModel
    {
        public DebugMessageViewModel(DataRow row)
            : base(row)
        {
        }

        public override UniversalLogComponentTypes ComponentType
        {
            get { return UniversalLogComponentTypes.DebugMessage; }
        }
    }
} // LORVIVIO.UniversalLog.ViewModel namespace
