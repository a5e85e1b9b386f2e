using System;
using System.IO;
using System.Runtime.Serialization;
using System.Xml.Linq;
using System.Xml.XPath;
using LORVIVIO.Model.Common;
using LORVIVIO.Model.Common.Animation;

namespace LORVIVIO.Model.Animation
{
    /// <summary>
    /// One exported part of a cutscene; its duration is read from the part's cut data file.
    /// </summary>
    [DataContract]
    [Serializable()]
    public class CutscenePart : AssetBase, ICutscenePart
    {
        #region Properties
        /// <summary>
        /// The part's length in seconds (the cut file's fTotalDuration value; zero when the file
        /// is missing or holds none).
        /// </summary>
        [DataMember]
        public float Duration { get; protected set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// A part whose duration is known.
        /// </summary>
        public CutscenePart(String name, float duration)
            : base(name)
        {
            this.Duration = duration;
        }

        /// <summary>
        /// A part whose duration is read from its cut data file.
        /// </summary>
        public CutscenePart(String name, String cutDataFile)
            : this(name, ReadDuration(cutDataFile))
        {
        }
        #endregion // Constructor(s)

        #region Private Methods
        /// <summary>
        /// The fTotalDuration value of a cut data file; zero when the file does not exist.
        /// </summary>
        private static float ReadDuration(String cutDataFile)
        {
            if (String.IsNullOrEmpty(cutDataFile) || !File.Exists(cutDataFile))
                return 0.0f;

            XDocument doc = XDocument.Load(cutDataFile);
            XAttribute value = doc.XPathSelectElement("/rage__cutfCutsceneFile2/fTotalDuration")?.Attribute("value");
            float duration;
            if (value != null && Single.TryParse(value.Value, System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture, out duration))
            {
                return duration;
            }
            return 0.0f;
        }
        #endregion // Private Methods
    } // CutscenePart
}
