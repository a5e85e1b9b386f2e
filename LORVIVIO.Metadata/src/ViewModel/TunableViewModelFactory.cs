/*
 * Chooses a view model by the tunable's runtime type: structures get StructureTunableViewModel,
 * arrays get ArrayTunableViewModel, and anything else gets a plain TunableViewModel. The structure
 * test runs first, so a tunable that is both becomes a structure view model.
 */
using LORVIVIO.Metadata.Data;

namespace LORVIVIO.Metadata.ViewModel
{
    public static class TunableViewModelFactory
    {
        public static ITunableViewModel Create(ITunableViewModel parent, ITunable tunable)
        {
            if (tunable is ITunableStructure)
            {
                return new StructureTunableViewModel(parent, tunable as ITunableStructure);
            }

            if (tunable is ITunableArray)
            {
                return new ArrayTunableViewModel(parent, tunable as ITunableArray);
            }

            return new TunableViewModel(parent, tunable);
        }
    }

} // LORVIVIO.Metadata.ViewModel namespace
