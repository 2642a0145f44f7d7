/*
 * Declares the contract for handlers that turn a download request into a result asynchronously,
 * with optional progress reporting and cancellation.
 */
using Elrenex.Core.Download.Request;

namespace Elrenex.Core.Download;

public abstract class DownloadRequestHandler<TRequest,TResult> where TRequest : IDownloadRequest
{
    public abstract Task<TResult> HandleRequestAsync(TRequest request, IProgress<float>? progress = null, CancellationToken cancellationToken = default);
}
