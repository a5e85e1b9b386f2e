/*
 * Holds one cutscene part: its name, mission, file paths, owning project and the shots it
 * contains.
 */
using System.Collections.Generic;
using LORVIVIO.Configuration;

namespace LORVIVIO.TechArt.Cutscene
{
    public class PartDefinition
    {
        public string Name { get; set; }
        public string MissionName { get; set; }
        public string FbxFilePath { get; set; }
        public string CutFilePath { get; set; }
        public List<ShotDefinition> ShotDefinitionList { get; set; }
        public IProject OwnerProject { get; set; }

        public PartDefinition()
        {
            // The shot list starts empty, so callers can add shots without first creating it.
            ShotDefinitionList = new List<ShotDefinition>();
        }
    }
}
