/*
 * Checks each download request and hands it to either a single-stream or a segmented HTTP
 * downloader, chosen by the requested segment count. Both inner clients are built once in the
 * constructor, share the same HttpClient, and live as long as this instance. DownloadAsync
 * resolves a save location, builds an operation through MakeDownload, forwards progress, awaits it
 * and returns the save location. After disposal, cancellation calls are ignored and DownloadAsync
 * throws.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Elrenex.Core.Download.Exceptions;
using Elrenex.Core.Download.Request;

namespace Elrenex.Core.Download;

public class HttpFileDownloadClient : IDisposable, IDownloadClient<FileDownloadRequest>
{
    private readonly SingleHttpFileDownloadClient _singleClient;
    private readonly SegmentHttpFileDownloadClient _segmentClient;
    private readonly ILogger<HttpFileDownloadClient> _logger;
    /// <summary>
    /// Volatile so other threads see the flag that Dispose sets.
    /// </summary>
    private volatile bool _disposed;

    public HttpFileDownloadClient(HttpClient httpClient = null, ILogger<HttpFileDownloadClient> logger = null)
    {
        // A LoggerFactory with no providers registered discards every message, so logging is
        // silent unless the caller supplies a logger.
        _logger = logger ?? new Logger<HttpFileDownloadClient>(new LoggerFactory());
        // Both inner clients get the same httpClient argument, which may be null.
        _singleClient = new SingleHttpFileDownloadClient(httpClient, null);
        _segmentClient = new SegmentHttpFileDownloadClient(httpClient, null);
    }


    public void CancelDownload(string reason = null)
    {
        if (_disposed)
        {
            _logger.LogWarning("Cannot cancel download - client is disposed");
            return;
        }

        _logger.LogInformation("Cancelling download operation. Reason: {Reason}", reason ?? "No reason provided");
        
        // Cancels on both inner clients because this class does not track which one is running the
        // current operation.
        _singleClient.CancelDownload(reason);
        _segmentClient.CancelDownload(reason);
    }

    /// <summary>
    /// Cancels a specific download segment
    /// </summary>
    /// <param name="segmentIndex">Index of the segment to cancel</param>
    public void CancelSegment(int segmentIndex, string reason = null)
    {
        if (_disposed)
        {
            _logger.LogWarning("Cannot cancel segment - client is disposed");
            return;
        }

        _logger.LogInformation("Cancelling segment {SegmentIndex}. Reason: {Reason}", 
            segmentIndex, reason ?? "No reason provided");
        
        // Goes only to the segmented client, since single-stream downloads have no segments.
        _segmentClient.CancelSegment(segmentIndex, reason);
    }

    public Operation MakeDownload(string sourceUrl, DownloadDestination destination, Options options = null)
    {
        if (string.IsNullOrWhiteSpace(sourceUrl))
        {
            _logger.LogError("Source URL cannot be null or empty");
            throw new ArgumentException("Source URL cannot be null or empty", nameof(sourceUrl));
        }

        if (destination == null)
        {
            _logger.LogError("Destination cannot be null");
            throw new ArgumentNullException(nameof(destination));
        }

        // Missing options fall back to defaults, and the default SegmentCount decides which inner
        // client is used.
        options ??= new Options();

        _logger.LogInformation("Creating download operation for URL: {SourceUrl} with {SegmentCount} segments", 
            sourceUrl, options.SegmentCount);

        // Determine which client to use based on SegmentCount
        if (options.SegmentCount == 1)
        {
            _logger.LogInformation("Using single segment download client");
            return _singleClient.MakeDownload(sourceUrl, destination, options);
        }
        else
        {
            _logger.LogInformation("Using multi-segment download client with {SegmentCount} segments", options.SegmentCount);
            return _segmentClient.MakeDownload(sourceUrl, destination, options);
        }
    }

    public Operation MakeDownload(string sourceUrl, string destinationPath, Options options = null)
    {
        if (string.IsNullOrWhiteSpace(destinationPath))
        {
            _logger.LogError("Destination path cannot be null or empty");
            throw new ArgumentException("Destination path cannot be null or empty", nameof(destinationPath));
        }

        // Wraps the plain path so both overloads share the same URL check and routing.
        var destination = DownloadDestination.Named(destinationPath);
        return MakeDownload(sourceUrl, destination, options);
    }


    public async Task<object> DownloadAsync(FileDownloadRequest request, IProgress<float> progress = null, CancellationToken cancellationToken = default)
    {
        if (request == null)
        {
            _logger.LogError("Download request cannot be null");
            throw new ArgumentNullException(nameof(request));
        }

        if (_disposed)
        {
            _logger.LogError("Cannot perform download operation on disposed client");
            throw new ObjectDisposedException(nameof(HttpFileDownloadClient));
        }

        try
        {
            var saveLocation = request.GetSaveLocation();
            _logger.LogInformation("Starting download for URL: {Url} to location: {SaveLocation}", request.Url, saveLocation);
            
            
            // No options are passed, so every DownloadAsync call uses default Options and their
            // default segment count.
            var operation = MakeDownload(request.Url, saveLocation);
            if (progress != null)
                operation.DownloadProgressChanged += progress.Report;
            await operation.StartAsync(cancellationToken);
            
            _logger.LogInformation("Download completed successfully for URL: {Url}", request.Url);
            return saveLocation;
        }
        catch (Exception ex) when (!(ex is DownloadRequestException) && !(ex is DownloadNetworkException))
        {
            _logger.LogError(ex, "Unexpected error during download for URL: {Url}", request.Url);
            throw new DownloadRequestException($"Unexpected error during download for URL: {request.Url}", ex);
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        // The finalizer path (disposing false) does nothing, and a second Dispose returns at once.
        if (!disposing || _disposed) return;
        _logger?.LogDebug("Disposing HttpFileDownloadClient");

        _singleClient?.Dispose();
        _segmentClient?.Dispose();
        // The flag is set only after both inner clients have been disposed.
        _disposed = true;
    }
}
