namespace Elrenex.Core.Download.Exceptions;

/// <summary>
/// An HTTP request that still failed after its retries; Url is the address it was sent to.
/// </summary>
public class DownloadNetworkException : Exception
{
    public string Url { get; }

    public DownloadNetworkException(string message, string url, Exception? innerException) : base(message, innerException)
    {
        Url = url;
    }
}
