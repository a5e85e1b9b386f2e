/*
 * Names top-level MIME categories for MimeContentType attributes; Unknown is last, number 6.
 */
namespace LORVIVIO.Base.Net
{

    public enum MimeType
    {
        Application,
        Audio,
        Image,
        Message,
        Text,
        Video,
        Unknown,
    }

} // LORVIVIO.Base.Net namespace
