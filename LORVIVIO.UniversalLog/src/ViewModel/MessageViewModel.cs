/*
 * Builds a log entry view model from a data row that reports the Message component type and adds
 * nothing else.
 */
using System.Data;

namespace LORVIVIO.UniversalLog.ViewModel
{
    public class MessageViewModel : UniversalLogComponentViewModel
    {
        public MessageViewModel(DataRow row)
            : base(row)
        {
        }

        public override UniversalLogComponentTypes ComponentType
        {
            get { return UniversalLogComponentTypes.Message; }
        }
    }
} // LORVIVIO.UniversalLog.ViewModel namespace
