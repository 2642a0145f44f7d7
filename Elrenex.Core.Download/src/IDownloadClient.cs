namespace Elrenex.Core.Download;

/// <summary>
/// Carries out one request of type TRequest; the result is what the request produced, such as the
/// saved file's path.
/// </summary>
public interface IDownloadClient<TRequest>
{
    Task<object> DownloadAsync(TRequest request, IProgress<float>? progress = null, CancellationToken cancellationToken = default);
}
