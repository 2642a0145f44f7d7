namespace Elrenex.Core.Download.Request;

/// <summary>
/// Base of the concrete request types.
/// </summary>
public abstract class DownloadRequest : IDownloadRequest
{
    public abstract string GetRequestKey();
}
