/*
 * Describes one shot: its name, cut file and start and end frames, with a link back to its part.
 */
namespace LORVIVIO.TechArt.Cutscene
{
    public class ShotDefinition
    {
        public PartDefinition Parent { get; set; }
        public string Name { get; set; }
        public string CutFilePath { get; set; }
        public int StartFrame { get; set; }
        public int EndFrame { get; set; }
    }
}
