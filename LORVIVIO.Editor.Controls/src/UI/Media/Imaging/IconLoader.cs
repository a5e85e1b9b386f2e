/*
 * Starts loading one image URI as soon as it is constructed, with the decoded size capped at 192.
 * The pending work is exposed as LoadingTask and the finished result as LoadedIcon.
 * ImageLoadRequest.Create builds the request, so the URI's scheme and extension decide how the
 * image is fetched and decoded.
 */
using System;
using System.Threading.Tasks;

namespace LORVIVIO.Editor.UI.Media.Imaging
{
    public class IconLoader : IDisposable
    {
        #region Fields

        private readonly ImageLoadRequest _request;

        #endregion Fields

        #region Constructors

        public IconLoader(Uri uri)
        {
            _request = ImageLoadRequest.Create(uri);
            _request.MaximumSize = 192;
            LoadingTask = CreateIconAsync();
        }

        #endregion Constructors

        #region Properties

        public LoadedIcon LoadedIcon { get; private set; }

        public Task<LoadedIcon> LoadingTask { get; private set; }

        #endregion Properties

        #region Methods

        public void Cancel()
        {
            _request.Cancel();
        }

        public void Dispose()
        {
            _request.Dispose();
            // Task.Dispose throws on a task that has not finished, so the loading task is disposed
            // only once it has completed.
            if (LoadingTask.IsCompleted)
                LoadingTask.Dispose();
        }

        private async Task<LoadedIcon> CreateIconAsync()
        {
            ImageLoadResponse response = await _request.GetResponseAsync();
            // The response is wrapped whatever its outcome. LoadedIcon stays null until this line
            // runs.
            LoadedIcon = new LoadedIcon(response);
            return LoadedIcon;
        }

        #endregion Methods
    }
}
