using Elrenex.Core.Download.Caching;

namespace Elrenex.Core.Download.Request;

/// <summary>
/// Downloads one URL to one file; with a CacheManager a cached copy can serve it.
/// </summary>
public class FileDownloadRequest : DownloadRequest
{
    public string Url { get; }
    public string SaveLocation { get; }
    public CacheManager? CacheManager { get; }

    public FileDownloadRequest(string url, string saveLocation, CacheManager? cacheManager = null)
    {
        Url = url;
        SaveLocation = saveLocation;
        CacheManager = cacheManager;
    }

    /// <summary>
    /// The same URL saved to the same place is the same download.
    /// </summary>
    public override string GetRequestKey() => $"{Url}|{SaveLocation}";

    /// <summary>
    /// The full path of SaveLocation.
    /// </summary>
    public string GetSaveLocation() => Path.GetFullPath(SaveLocation);
}
