/*
 * Builds a profiling log entry from a data row plus a flag saying whether it opens or closes a
 * timed span; the graph view model pairs each closing entry with the latest open one.
 */
using System.Data;

namespace LORVIVIO.UniversalLog.ViewModel
{
    public class ProfilingViewModel : UniversalLogComponentViewModel
    {
        private bool isEnd;

        public ProfilingViewModel(DataRow row, bool end)
            : base(row)
        {
            this.isEnd = end;
        }

        public override UniversalLogComponentTypes ComponentType
        {
            get { return UniversalLogComponentTypes.Profiling; }
        }

        public bool IsProfileEnd
        {
            get { return this.isEnd; }
        }
    }
} // LORVIVIO.UniversalLog.ViewModel namespace
