/*
 * Wraps an AsyncInstantiateOperation in a Task that polls isDone once per Task.Yield, reports
 * progress and checks the token on each pass, then returns the first instantiated object.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace Elrenex.Unity.Core.Utils
{
    /// <summary>
    /// Extension methods for Unity's AsyncInstantiateOperation
    /// </summary>
    public static class AsyncInstantiateOperationExtensions
    {
        /// <summary>
        /// Wait for async instantiation to complete
        /// </summary>
        public static async Task<T> AsTask<T>(
            this AsyncInstantiateOperation<T> operation,
            IProgress<float> progress = null,
            CancellationToken cancellationToken = default) where T : UnityEngine.Object
        {
            while (!operation.isDone)
            {
                // Throwing here only ends the wait; the instantiation operation itself keeps
                // running.
                cancellationToken.ThrowIfCancellationRequested();
                progress?.Report(operation.progress);
                await Task.Yield();
            }

            return operation.Result[0];
        }
    }
}
