/*
 * Declares an empty cutscene type whose constructor sets no state.
 */
namespace LORVIVIO.TechArt.Cutscene
{
    public class CutsceneDefinition
    {
        public CutsceneDefinition()
        {
            
        }
    }
}
