/*
 * Holds one task given at construction, so every GetValue call awaits the same result or
 * exception; GetValue never starts or restarts that task.
 */
using System;
using System.Threading.Tasks;

namespace LORVIVIO.Base.Threading
{
    public class AsyncLazy<TReturnType>
    {
        private readonly Task<TReturnType> _getValueTask;

        public AsyncLazy(Task<TReturnType> getValueTask)
        {
            if (getValueTask == null)
            {
                throw new ArgumentNullException(nameof(getValueTask));
            }

            _getValueTask = getValueTask;
        }

        public async Task<TReturnType> GetValue()
        {
            return await _getValueTask;
        }
    }
}
