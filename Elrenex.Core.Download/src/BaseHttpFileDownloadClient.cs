using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Elrenex.Core.Download.Request;
using Elrenex.Core.Download.Exceptions;
using Elrenex.Core.Jobs;
using Microsoft.Extensions.Logging;

namespace Elrenex.Core.Download;

/// <summary>
/// Base class for HTTP file download clients that standardizes the download interface
/// across different implementation approaches and provides common utility methods.
/// </summary>
public abstract class BaseHttpFileDownloadClient : IDownloadClient<FileDownloadRequest>, IDisposable
{
    protected readonly HttpClient _client;
    protected long _totalBytesDownloaded;
    protected volatile bool _disposed;
    protected readonly object _disposalLock = new object();
    protected readonly ILogger _logger;

    /// <summary>
    /// Initializes a new instance of the HTTP file download client.
    /// </summary>
    /// <param name="httpClient">Optional HTTP client to use. If null, a new instance will be created.</param>
    /// <param name="logger">Optional logger instance.</param>
    protected BaseHttpFileDownloadClient(HttpClient? httpClient = null, ILogger? logger = null)
    {
        _client = httpClient ?? new HttpClient();
        // A LoggerFactory with no providers drops every message, so logging is silent unless a
        // logger is passed in.
        _logger = logger ?? new Microsoft.Extensions.Logging.Logger<BaseHttpFileDownloadClient>(new LoggerFactory());
    }

    /// <summary>
    /// Cancels the current download operation.
    /// </summary>
    public abstract void CancelDownload(string? reason = null);

    /// <summary>
    /// Creates a download operation with the specified parameters.
    /// </summary>
    /// <param name="sourceUrl">The URL to download from.</param>
    /// <param name="destination">The destination where the downloaded content will be saved.</param>
    /// <param name="options">Optional configuration for the download process.</param>
    /// <returns>An <see cref="Operation"/> instance that can be started and managed.</returns>
    public abstract Operation MakeDownload(string sourceUrl, DownloadDestination destination, Options? options = null);

    /// <summary>
    /// Creates a download operation with the specified parameters using a string destination path.
    /// </summary>
    /// <param name="sourceUrl">The URL to download from.</param>
    /// <param name="destinationPath">The file path where the downloaded content will be saved.</param>
    /// <param name="options">Optional configuration for the download process.</param>
    /// <returns>An <see cref="Operation"/> instance that can be started and managed.</returns>
    public Operation MakeDownload(string sourceUrl, string destinationPath, Options? options = null)
    {
        // The path is checked before a DownloadDestination is built from it.
        if (string.IsNullOrWhiteSpace(destinationPath))
        {
            _logger.LogError("Destination path cannot be null or empty");
            throw new ArgumentException("Destination path cannot be null or empty", nameof(destinationPath));
        }

        var destination = DownloadDestination.Named(destinationPath);
        return MakeDownload(sourceUrl, destination, options);
    }

    /// <summary>
    /// Downloads a file based on the provided <see cref="FileDownloadRequest"/>.
    /// </summary>
    /// <param name="request">The download request containing source URL and save location.</param>
    /// <param name="progress">Optional progress reporter.</param>
    /// <param name="cancellationToken">Token for cancellation.</param>
    /// <returns>The path of the downloaded file.</returns>
    /// <exception cref="ArgumentNullException">Thrown when the request is null.</exception>
    /// <exception cref="ObjectDisposedException">Thrown when the client has been disposed.</exception>
    /// <exception cref="DownloadRequestException">Thrown when the request is invalid.</exception>
    /// <exception cref="DownloadNetworkException">Thrown when a network error occurs during download.</exception>
    public async Task<object> DownloadAsync(
        FileDownloadRequest request,
        IProgress<float>? progress = null,
        CancellationToken cancellationToken = default)
    {
        if (request == null)
        {
            _logger.LogError("Download request cannot be null");
            throw new ArgumentNullException(nameof(request));
        }

        // This read takes no lock; _disposed is volatile so a Dispose on another thread is seen
        // here.
        if (_disposed)
        {
            _logger.LogError("Cannot perform download operation on disposed client");
            throw new ObjectDisposedException(nameof(BaseHttpFileDownloadClient));
        }

        try
        {
            var saveLocation = request.GetSaveLocation();

            _logger.LogInformation("Starting download for URL: {Url} to location: {SaveLocation}", 
                request.Url, saveLocation);

            // The file goes to the resolved location that is returned below; an empty or
            // whitespace SaveLocation is rejected before any request is made.
            var operation = MakeDownload(request.Url, saveLocation);
            if (progress != null)
                operation.DownloadProgressChanged += progress.Report;
            await operation.StartAsync(cancellationToken);

            _logger.LogInformation("Download completed successfully for URL: {Url}", request.Url);
            return saveLocation;
        }
        catch (Exception ex) when (ex is not DownloadRequestException && ex is not DownloadNetworkException)
        {
            _logger.LogError(ex, "Unexpected error during download for URL: {Url}", request.Url);
            throw new DownloadRequestException(
                $"Unexpected error during download for URL: {request.Url}", ex);
        }
    }

    /// <summary>
    /// Gets information about server support for segmented downloads.
    /// </summary>
    /// <param name="url">The URL to check for segment download support.</param>
    /// <param name="options">Download options including headers and timeout settings.</param>
    /// <param name="client">The HTTP client to use for the request.</param>
    /// <returns>
    /// A <see cref="FileDownloadInfo"/> object containing information about the server's
    /// download capabilities, including whether segmented downloads are supported
    /// and the total file size.
    /// </returns>
    protected async Task<FileDownloadInfo> GetServerDownloadSupportedInfoAsync(string url, Options options, HttpClient client)
    {
        // -1 from either probe means "unknown". A total of 0 still counts as range-capable, since
        // the test is > -1.
        var info = new FileDownloadInfo
        {
            TotalBytes = await GetRangeSupportedTotalDownloadBytesAsync(url, options, client)
        };

        // If range-supported total bytes is larger than -1, it supports range
        if (info.TotalBytes > -1)
        {
            info.IsRangeDownloadSupported = true;
            return info;
        }

        // Otherwise, determine total download bytes using a plain GET request
        info.TotalBytes = await GetTotalDownloadBytesAsync(url, options, client);
        return info;
    }

    /// <summary>
    /// Gets the total bytes of a resource that supports range requests by making a test range request.
    /// </summary>
    protected async Task<long> GetRangeSupportedTotalDownloadBytesAsync(string url, Options options, HttpClient client)
    {
        using var request = new HttpRequestMessage(HttpMethod.Get, url);
        // The caller's configuration runs before the Range header is set, so any Range it adds is
        // replaced.
        options.RequestConfiguration?.Invoke(request);

        // Try to get a small range to check if range requests are supported
        request.Headers.Range = new RangeHeaderValue(0, 0);
        using var response = await SendWithRetriesAsync(request, options.MaxTryAgainOnFailover, HttpCompletionOption.ResponseHeadersRead, client);

        // A 200 here means the server ignored the range and is sending the whole body. Because
        // only the headers were read, disposing the response drops that body.
        if (response.StatusCode != System.Net.HttpStatusCode.PartialContent)
        {
            return -1;
        }

        // Get total size from Content-Range header
        var contentRange = response.Content.Headers.ContentRange;
        // A Content-Range with "*" as its length gives -1 even on 206. The caller then treats the
        // resource as not range-capable and falls back to a plain GET.
        return contentRange?.HasLength == true ? response.Content.Headers.ContentRange!.Length!.Value : -1;
    }

    /// <summary>
    /// Gets the total download bytes from the Content-Length of a GET request.
    /// </summary>
    protected async Task<long> GetTotalDownloadBytesAsync(string url, Options options, HttpClient client)
    {
        using var request = new HttpRequestMessage(HttpMethod.Get, url);
        options.RequestConfiguration?.Invoke(request);
        using var response = await SendWithRetriesAsync(request, options.MaxTryAgainOnFailover, HttpCompletionOption.ResponseHeadersRead, client);
        // Without a Content-Length header, as with a chunked response, the size stays unknown
        // (-1).
        return response.Content.Headers.ContentLength ?? -1;
    }

    /// <summary>
    /// Sends an HTTP request with retry logic.
    /// </summary>
    protected async Task<HttpResponseMessage> SendWithRetriesAsync(HttpRequestMessage request, int maxRetries,
        HttpCompletionOption completionOption = HttpCompletionOption.ResponseContentRead,
        HttpClient? client = null)
    {
        Exception? lastException = null;
        
        for (int attempt = 0; attempt < maxRetries; attempt++)
        {
            try
            {
                _logger.LogDebug("Sending HTTP request (attempt {Attempt}/{MaxRetries}) to {Url}", 
                    attempt + 1, maxRetries, request.RequestUri);
                
                // Clone request so we don't reuse the same instance
                using var newRequest = new HttpRequestMessage(request.Method, request.RequestUri);
                // Only request headers are copied here; content headers belong to the Content
                // object, which is reused as-is.
                foreach (var header in request.Headers)
                    newRequest.Headers.TryAddWithoutValidation(header.Key, header.Value);
                if (request.Content != null)
                    newRequest.Content = request.Content;

                var response = await (client ?? _client).SendAsync(newRequest, completionOption);
                
                if (response.IsSuccessStatusCode)
                {
                    _logger.LogDebug("HTTP request successful (attempt {Attempt})", attempt + 1);
                    return response;
                }
                
                _logger.LogWarning("HTTP request failed with status {StatusCode} (attempt {Attempt}/{MaxRetries})", 
                    response.StatusCode, attempt + 1, maxRetries);
                
                response.EnsureSuccessStatusCode();
                return response; // Won't reach here, EnsureSuccessStatusCode will throw
            }
            catch (HttpRequestException ex) when (attempt < maxRetries - 1)
            {
                // Non-success statuses arrive here too, because EnsureSuccessStatusCode throws
                // HttpRequestException, so they are retried like transport errors. Waits grow as
                // 500 * 2^attempt ms: 500, 1000, 2000, 4000. On the final attempt the filter fails
                // and the exception leaves the loop unwrapped.
                lastException = ex;
                var backoff = TimeSpan.FromMilliseconds(500 * Math.Pow(2, attempt));
                _logger.LogWarning(ex, "HTTP request failed (attempt {Attempt}/{MaxRetries}), retrying in {Backoff}ms", 
                    attempt + 1, maxRetries, backoff.TotalMilliseconds);
                await Task.Delay(backoff);
            }
            catch (TaskCanceledException ex) when (attempt < maxRetries - 1)
            {
                // HttpClient reports its own timeout as TaskCanceledException, so timeouts get the
                // same backoff as other failures.
                lastException = ex;
                var backoff = TimeSpan.FromMilliseconds(500 * Math.Pow(2, attempt));
                _logger.LogWarning(ex, "HTTP request timed out (attempt {Attempt}/{MaxRetries}), retrying in {Backoff}ms", 
                    attempt + 1, maxRetries, backoff.TotalMilliseconds);
                await Task.Delay(backoff);
            }
        }
        
        _logger.LogError(lastException, "HTTP request failed after {MaxRetries} attempts to {Url}", 
            maxRetries, request.RequestUri);
        throw new DownloadNetworkException(
            $"Failed to complete HTTP request after {maxRetries} retries", 
            request.RequestUri?.ToString() ?? "unknown", 
            lastException);
    }

    /// <summary>
    /// Calculates the delay needed to limit bandwidth usage.
    /// </summary>
    protected static int CalculateDelay(int bufferSize, long maxBytesPerSecond)
    {
        // This is the milliseconds one buffer should take at the cap: 8192 bytes at 1048576 B/s
        // gives 7.8125, truncated to 7. maxBytesPerSecond must be positive.
        return (int)((bufferSize / (double)maxBytesPerSecond) * 1000);
    }

    /// <summary>
    /// Raised when download starts.
    /// </summary>
    protected event Action? DownloadStarted;
    
    /// <summary>
    /// Raised when segment download progress changes.
    /// </summary>
    protected event Action<int, float>? SegmentDownloadProgressChanged;
    
    /// <summary>
    /// Raised when download completes.
    /// </summary>
    protected event Action? DownloadCompleted;
    
    /// <summary>
    /// Raised when file metadata is determined.
    /// </summary>
    protected event Action<Metadata>? MetaDataDetermined;

    /// <summary>
    /// Raises the DownloadStarted event.
    /// </summary>
    protected virtual void OnDownloadStarted() => DownloadStarted?.Invoke();

    /// <summary>
    /// Raises the DownloadCompleted event.
    /// </summary>
    protected virtual void OnDownloadCompleted() => DownloadCompleted?.Invoke();

    /// <summary>
    /// Raises the segment download progress event.
    /// </summary>
    protected virtual void OnSegmentDownloadProgressChanged(int segmentIndex, float progress) => 
        SegmentDownloadProgressChanged?.Invoke(segmentIndex, progress);

    /// <summary>
    /// Raises the metadata determined event.
    /// </summary>
    protected virtual void OnMetaDataDetermined(Metadata metadata) => MetaDataDetermined?.Invoke(metadata);

    /// <summary>
    /// Disposes of the resources used by the HTTP file download client.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Releases the unmanaged resources used by the HTTP file download client
    /// and optionally releases the managed resources.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        // Only managed resources are held, so a finalizer-path call has nothing to release.
        if (!disposing)
            return;

        lock (_disposalLock)
        {
            if (_disposed)
                return;

            _logger?.LogDebug("Disposing BaseHttpFileDownloadClient");

            // The client is disposed even when the caller supplied it, so a shared HttpClient must
            // not outlive this object's use elsewhere.
            _client?.Dispose();

            // The flag is set only after disposal, inside the lock, so a second concurrent Dispose
            // waits and then returns at the check above.
            _disposed = true;
        }
    }    
}
