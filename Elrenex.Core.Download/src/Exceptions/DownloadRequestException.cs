namespace Elrenex.Core.Download.Exceptions;

/// <summary>
/// A download request that could not be carried out: bad input, a failed or cancelled operation.
/// </summary>
public class DownloadRequestException : Exception
{
    public DownloadRequestException(string message) : base(message)
    {
    }

    public DownloadRequestException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
