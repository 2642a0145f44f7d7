using Elrenex.Core.Download.Request;
using Elrenex.Core.Jobs;

namespace Elrenex.Core.Download;

/// <summary>
/// Queues download requests as jobs and runs each through the handler registered for its type.
/// </summary>
public interface IDownloadManager
{
    int Enqueue<TRequest>(TRequest request, DuplicationEnqueuePolicy duplicationEnqueuePolicy = DuplicationEnqueuePolicy.NoDuplicate)
        where TRequest : IDownloadRequest;

    void RegisterRequestHandlerFactory<TRequest, TResult>(Func<DownloadRequestHandler<TRequest, TResult>> handlerFactory)
        where TRequest : IDownloadRequest;

    Task<object?> WaitAsync(int downloadJobId);

    Task WaitForAllDownloadsToComplete();

    bool CancelDownload(int downloadJobId);

    bool CancelDownload(string requestKey);

    JobStatus GetDownloadStatus(string requestKey);

    object? GetDownloadResult(string requestKey);
}
