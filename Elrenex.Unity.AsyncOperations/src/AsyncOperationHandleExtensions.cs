/*
 * Wraps ResourceManagement operation handles as awaitable tasks by polling until each handle is
 * done, reporting its progress and checking cancellation on each pass.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Elrenex.Unity.AsyncOperations
{
    public static class AsyncOperationHandleExtensions
    {
        public static async Task<bool> AsTask(
            this AsyncOperationHandle handle,
            IProgress<float> progress = null,
            CancellationToken cancellationToken = default )
        {
            while ( !handle.IsDone )
            {
                // Cancelling ends only the wait; the handle itself is left untouched.
                cancellationToken.ThrowIfCancellationRequested();
                progress?.Report( handle.PercentComplete );
                // Yielding lets the loop resume later instead of blocking the thread.
                await Task.Yield();
            }

            // Failure comes back as false, not as an exception.
            return handle.Status == AsyncOperationStatus.Succeeded;
        }

        public static async Task<T> AsTask<T>(
            this AsyncOperationHandle<T> handle,
            IProgress<float> progress = null,
            CancellationToken cancellationToken = default )
        {
            while ( !handle.IsDone )
            {
                cancellationToken.ThrowIfCancellationRequested();
                progress?.Report( handle.PercentComplete );
                await Task.Yield();
            }

            // Result is returned whatever the final status is.
            return handle.Result;
        }
    }
}
