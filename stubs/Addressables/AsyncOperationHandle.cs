// Stand-in for the Addressables package's operation handles: a handle wraps a task, reports
// progress and download status, and stops being valid once released. As the package's, its Task
// completes without throwing when the operation fails; Status and OperationException tell the
// failure. Not the package itself.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus
    {
        None,
        Succeeded,
        Failed
    }

    public struct DownloadStatus
    {
        public long TotalBytes;
        public long DownloadedBytes;
        public bool IsDone;

        public float Percent => TotalBytes > 0 ? (float)DownloadedBytes / TotalBytes : IsDone ? 1f : 0f;
    }

    /// <summary>
    /// What all copies of one handle share.
    /// </summary>
    internal sealed class OperationState
    {
        public volatile bool Released;
        public long TotalBytes;
        public long DownloadedBytes;
        public readonly CancellationTokenSource Cancellation = new();
    }

    public struct AsyncOperationHandle<TObject>
    {
        internal readonly OperationState State;
        private readonly System.Threading.Tasks.Task<TObject> _task;
        private readonly System.Threading.Tasks.Task<TObject> _completion;

        internal AsyncOperationHandle(OperationState state, System.Threading.Tasks.Task<TObject> task)
        {
            State = state;
            _task = task;
            _completion = task.ContinueWith(t => t.IsCompletedSuccessfully ? t.Result : default!, TaskContinuationOptions.ExecuteSynchronously);
        }

        public bool IsDone => _task.IsCompleted;

        public float PercentComplete => IsDone ? 1f : GetDownloadStatus().Percent;

        /// <summary>
        /// Status, Result, Task and OperationException still answer after the handle is released,
        /// unlike the Addressables package, which throws when any of them is read through an
        /// invalid handle.
        /// </summary>
        public AsyncOperationStatus Status => !IsDone ? AsyncOperationStatus.None
            : _task.IsCompletedSuccessfully ? AsyncOperationStatus.Succeeded : AsyncOperationStatus.Failed;

        public TObject Result => _task.IsCompletedSuccessfully ? _task.Result : default!;

        /// <summary>
        /// Gives the result, or the default when the operation fails.
        /// </summary>
        public System.Threading.Tasks.Task<TObject> Task => _completion;

        public Exception OperationException => _task.Exception?.InnerException!;

        public bool IsValid() => State != null && !State.Released;

        public DownloadStatus GetDownloadStatus() => new DownloadStatus
        {
            TotalBytes = Interlocked.Read(ref State.TotalBytes),
            DownloadedBytes = Interlocked.Read(ref State.DownloadedBytes),
            IsDone = IsDone
        };

        public static implicit operator AsyncOperationHandle(AsyncOperationHandle<TObject> handle) =>
            new AsyncOperationHandle(handle.State, handle._task);
    }

    public struct AsyncOperationHandle
    {
        internal readonly OperationState State;
        private readonly System.Threading.Tasks.Task _task;
        private readonly System.Threading.Tasks.Task _completion;

        internal AsyncOperationHandle(OperationState state, System.Threading.Tasks.Task task)
        {
            State = state;
            _task = task;
            _completion = task.ContinueWith(_ => { }, TaskContinuationOptions.ExecuteSynchronously);
        }

        public bool IsDone => _task.IsCompleted;

        public float PercentComplete => IsDone ? 1f : GetDownloadStatus().Percent;

        /// <summary>
        /// As in the generic handle, these members still answer after release, where the package
        /// throws for an invalid handle.
        /// </summary>
        public AsyncOperationStatus Status => !IsDone ? AsyncOperationStatus.None
            : _task.IsCompletedSuccessfully ? AsyncOperationStatus.Succeeded : AsyncOperationStatus.Failed;

        public System.Threading.Tasks.Task Task => _completion;

        public Exception OperationException => _task.Exception?.InnerException!;

        public bool IsValid() => State != null && !State.Released;

        public DownloadStatus GetDownloadStatus() => new DownloadStatus
        {
            TotalBytes = Interlocked.Read(ref State.TotalBytes),
            DownloadedBytes = Interlocked.Read(ref State.DownloadedBytes),
            IsDone = IsDone
        };
    }
}
