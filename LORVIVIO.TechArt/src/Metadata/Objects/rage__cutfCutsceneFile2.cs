using System;
using System.Collections.Generic;

namespace LORVIVIO.TechArt.Metadata.Objects
{
    /// <summary>
    /// Cutscene master file (data_master.cutxml); only the members the tools read.
    /// </summary>
    public class rage__cutfCutsceneFile2
    {
        public List<rage__cutfCutsceneFile2_SConcatData> concatDataList { get; set; } = new List<rage__cutfCutsceneFile2_SConcatData>();
    }

    /// <summary>
    /// One scene of a cutscene master file, with its frame range.
    /// </summary>
    public class rage__cutfCutsceneFile2_SConcatData
    {
        public String cSceneName { get; set; }
        public Int32Tunable iRangeStart { get; set; }
        public Int32Tunable iRangeEnd { get; set; }
    }
}
