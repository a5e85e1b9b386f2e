/*
 * Holds one manifest entry: a file's relative path, byte size and digest.
 */
namespace LORVIVIO.TechArt.DirectoryManifest
{
    public class ManifestItem
    {
        public string RelativeFilePath { get; set; }
        public long FileSize { get; set; }
        public string HashDigest { get; set; }
    }
}
