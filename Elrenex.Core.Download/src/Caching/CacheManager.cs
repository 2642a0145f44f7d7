namespace Elrenex.Core.Download.Caching;

/// <summary>
/// Keeps copies of downloaded files in one folder, one file per key. An entry counts as present
/// while its age is within the lifetime of the manager that asks.
/// </summary>
public class CacheManager
{
    private readonly string _cacheDirectory;
    private readonly TimeSpan _lifetime;

    public CacheManager(string cacheDirectory, TimeSpan lifetime)
    {
        _cacheDirectory = cacheDirectory;
        _lifetime = lifetime;
        Directory.CreateDirectory(cacheDirectory);
    }

    public string GenerateCacheKey(string url) => Utils.GenerateSHA256Hash(url);

    /// <summary>
    /// The cached copy's path, or null when there is none or it is older than the lifetime.
    /// </summary>
    public Task<string?> GetCachedFilePathAsync(string cacheKey)
    {
        var path = Path.Combine(_cacheDirectory, cacheKey);
        var fresh = File.Exists(path) && DateTime.UtcNow - File.GetLastWriteTimeUtc(path) <= _lifetime;
        return Task.FromResult(fresh ? path : null);
    }

    public async Task SaveToCacheAsync(string cacheKey, string filePath)
    {
        var path = Path.Combine(_cacheDirectory, cacheKey);
        Directory.CreateDirectory(_cacheDirectory);
        await using (var source = File.OpenRead(filePath))
        await using (var target = File.Create(path))
        {
            await source.CopyToAsync(target);
        }
        File.SetLastWriteTimeUtc(path, DateTime.UtcNow);
    }

    public Task ClearCacheAsync()
    {
        if (Directory.Exists(_cacheDirectory))
        {
            foreach (var file in Directory.GetFiles(_cacheDirectory))
                File.Delete(file);
        }
        return Task.CompletedTask;
    }
}
