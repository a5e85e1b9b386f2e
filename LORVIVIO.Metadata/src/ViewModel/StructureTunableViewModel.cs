/*
 * Wraps a structure tunable in a view model that adds nothing to its hierarchical base.
 */
namespace LORVIVIO.Metadata.ViewModel
{
    public class StructureTunableViewModel : HierarchicalTunableViewModel
    {
        /// <summary>
        /// Hands parent and tunable unchanged to the base constructor.
        /// </summary>
        public StructureTunableViewModel(ITunableViewModel parent, LORVIVIO.Metadata.Data.ITunableStructure tunable)
            : base(parent, tunable)
        {
        }
    }
}
