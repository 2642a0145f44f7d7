// Stand-in for the Addressables package's operation handles: a handle wraps a task, reports
// progress and download status, and stops being valid once released. Not the package itself.
using System;
using System.Threading;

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

        internal AsyncOperationHandle(OperationState state, System.Threading.Tasks.Task<TObject> task)
        {
            State = state;
            _task = task;
        }

        public bool IsDone => _task.IsCompleted;

        public float PercentComplete => IsDone ? 1f : GetDownloadStatus().Percent;

        public AsyncOperationStatus Status => !IsDone ? AsyncOperationStatus.None
            : _task.IsCompletedSuccessfully ? AsyncOperationStatus.Succeeded : AsyncOperationStatus.Failed;

        public TObject Result => _task.IsCompletedSuccessfully ? _task.Result : default!;

        /// <summary>
        /// Faults with the operation's exception when it fails.
        /// </summary>
        public System.Threading.Tasks.Task<TObject> Task => _task;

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

        internal AsyncOperationHandle(OperationState state, System.Threading.Tasks.Task task)
        {
            State = state;
            _task = task;
        }

        public bool IsDone => _task.IsCompleted;

        public float PercentComplete => IsDone ? 1f : GetDownloadStatus().Percent;

        public AsyncOperationStatus Status => !IsDone ? AsyncOperationStatus.None
            : _task.IsCompletedSuccessfully ? AsyncOperationStatus.Succeeded : AsyncOperationStatus.Failed;

        public System.Threading.Tasks.Task Task => _task;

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
