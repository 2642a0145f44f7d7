using Elrenex.Core.Download.Request;

namespace Elrenex.Core.Download.RequestHandler;

/// <summary>
/// Downloads a FileDownloadRequest through the given client and returns the saved file's path. A
/// fresh copy in the request's CacheManager serves the request; a download fills the cache.
/// </summary>
public class FileDownloadHandler : DownloadRequestHandler<FileDownloadRequest, string>
{
    private readonly IDownloadClient<FileDownloadRequest> _client;

    public FileDownloadHandler(IDownloadClient<FileDownloadRequest> client)
    {
        _client = client ?? throw new ArgumentNullException(nameof(client));
    }

    public override async Task<string> HandleRequestAsync(FileDownloadRequest request, IProgress<float>? progress = null, CancellationToken cancellationToken = default)
    {
        var cache = request.CacheManager;
        var cacheKey = cache?.GenerateCacheKey(request.Url);
        var cachedPath = cache == null ? null : await cache.GetCachedFilePathAsync(cacheKey!);
        if (cachedPath != null)
        {
            var savePath = request.GetSaveLocation();
            Directory.CreateDirectory(Path.GetDirectoryName(savePath)!);
            File.Copy(cachedPath, savePath, overwrite: true);
            progress?.Report(1f);
            return savePath;
        }

        var path = (string)await _client.DownloadAsync(request, progress, cancellationToken);
        if (cache != null)
            await cache.SaveToCacheAsync(cacheKey!, path);
        return path;
    }
}
