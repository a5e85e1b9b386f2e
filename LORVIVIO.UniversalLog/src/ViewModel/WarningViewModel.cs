/*
 * Builds a log entry view model from a data row that reports the Warning component type and adds
 * nothing else.
 */
using System.Data;

namespace LORVIVIO.UniversalLog.ViewModel
{
    public class WarningViewModel : UniversalLogComponentViewModel
    {
        public WarningViewModel(DataRow row)
            : base(row)
        {
        }

        public override UniversalLogComponentTypes ComponentType
        {
            get { return UniversalLogComponentTypes.Warning; }
        }
    }
} // LORVIVIO.UniversalLog.ViewModel namespace
