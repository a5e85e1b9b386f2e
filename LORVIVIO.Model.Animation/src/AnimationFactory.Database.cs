using System;
using LORVIVIO.Model.Common.Animation;
using LORVIVIO.Statistics.Client.ServiceClients;
using LORVIVIO.Statistics.Common.Dto.GameAssets;

namespace LORVIVIO.Model.Animation
{
    /// <summary>
    /// The statistics database side of the animation factory.
    /// </summary>
    public partial class AnimationFactory
    {
        #region Private Function(s)
        /// <summary>
        /// Creates a cutscene collection from the cutscenes the statistics server holds. The
        /// server keeps cutscenes as game assets with their duration, not per build, so the build
        /// identifier does not narrow them; each cutscene gets one part of that duration.
        /// </summary>
        private ICutsceneCollection CreateCutsceneCollectionFromDatabase(String buildIdentifier)
        {
            LocalCutsceneCollection cutscenes = new LocalCutsceneCollection();
            using (CutsceneClient client = new CutsceneClient())
            {
                foreach (CutsceneDto dto in client.GetAll().Items)
                {
                    Cutscene cutscene = new Cutscene(dto.Name, null, null);
                    cutscene.Parts.Add(new CutscenePart(dto.Name, dto.Duration));
                    cutscenes.Add(cutscene);
                }
            }
            return cutscenes;
        }

        /// <summary>
        /// Creates a clip dictionary collection from the statistics database: the statistics
        /// service only takes clip dictionary stats (CreateClipDictionaryStats), it has no call
        /// that returns them.
        /// </summary>
        private IClipDictionaryCollection CreateClipDictionaryCollectionFromDatabase(String buildIdentifier)
        {
            throw new NotSupportedException("The statistics service has no call that returns clip dictionaries.");
        }
        #endregion // Private Function(s)
    } // AnimationFactory
}
