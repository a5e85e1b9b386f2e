/*
 * Lets callers abandon IconStore requests. All calls share one CancellationTokenSource, and Cancel
 * makes every pending GetIconAsync throw OperationCanceledException without waiting for the
 * store's task to finish.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace LORVIVIO.Editor.UI.Media.Imaging
{
    public class IconStoreAsyncWrapper : IDisposable
    {
        #region Fields

        private readonly CancellationTokenSource _cancellationTokenSource;
        private readonly IconStore _store;

        #endregion Fields

        #region Constructors

        public IconStoreAsyncWrapper(IconStore store)
        {
            _cancellationTokenSource = new CancellationTokenSource();
            _store = store;
        }

        #endregion Constructors

        #region Properties

        public CancellationToken Token
        {
            get { return _cancellationTokenSource.Token; }
        }

        #endregion Properties

        #region Methods

        public void Cancel()
        {
            _cancellationTokenSource.Cancel();
        }

        public void Dispose()
        {
            _cancellationTokenSource.Dispose();
        }

        public async Task<IconFrame> GetIconAsync(Uri source, IconParameters parameters)
        {
            Task<IconFrame> loadTask = _store.GetIconAsync(source, parameters, Token);
            TaskCompletionSource<object> canceller = new TaskCompletionSource<object>();
            // The registration cancels canceller once the token is cancelled, so the WhenAny below
            // can return before the load ends; the load itself keeps running.
            Token.Register(() => canceller.TrySetCanceled());
            if (loadTask != await Task.WhenAny(loadTask, canceller.Task))
            {
                // Reached only when canceller finished first, which happens only after
                // cancellation, so this always throws.
                Token.ThrowIfCancellationRequested();
            }

            // loadTask has finished by this point, so Result does not block.
            return loadTask.Result;
        }

        #endregion Methods
    }
}
