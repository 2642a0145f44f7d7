namespace Elrenex.Core.Download.Request;

/// <summary>
/// A request the download manager can queue; requests with the same key are the same download.
/// </summary>
public interface IDownloadRequest
{
    string GetRequestKey();
}
