/*
 * Report sub-kinds, where Unknown is 0 and therefore the default value.
 */
namespace LORVIVIO.Interop.Bugstar.Search
{

    public enum ReportSubType
    {
        Unknown,

        Report,

        Screen,

        Notification,

        FlashReport
	}
} // LORVIVIO.Interop.Bugstar.Search namespace
