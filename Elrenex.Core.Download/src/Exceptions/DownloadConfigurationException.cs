namespace Elrenex.Core.Download.Exceptions;

/// <summary>
/// The download manager is set up wrongly, for example with no handler for a request type.
/// </summary>
public class DownloadConfigurationException : Exception
{
    public DownloadConfigurationException(string message) : base(message)
    {
    }
}
