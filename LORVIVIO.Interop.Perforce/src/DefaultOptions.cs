using Perforce.P4;

namespace LORVIVIO.Interop.Perforce
{
	public static class DefaultOptions
	{

		/// <summary>
		/// Gets the default options to use when retrieving a files meta data information.
		/// </summary>
		public static GetFileMetaDataCmdOptions GetDefaultFileMetaDataCmdOptions(GetFileMetadataCmdFlags flags)
        {
			// Passes only the flags; the null arguments and -1 leave every other filter and limit
			// unset.
			return new GetFileMetaDataCmdOptions(flags, null, null, -1, null, null, null);
		}
	}
} // LORVIVIO.Interop.Perforce namespace
