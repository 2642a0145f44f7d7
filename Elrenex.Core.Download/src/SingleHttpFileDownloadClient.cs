/*
 * Downloads one URL into one file over a single HTTP stream, and wraps the work in an Operation
 * that runs later. MakeDownload checks its inputs, resolves the destination path and creates its
 * folder right away. It then returns an Operation whose delegate, on each run, builds a fresh
 * HttpClient, links the caller's token with the client-wide cancellation source and forwards this
 * client's events to that Operation only while the run lasts. DownloadAsync sends the GET, reports
 * metadata, copies the body block by block, reports progress and throttles. CancelDownload swaps
 * the shared token source, so it reaches only runs already linked to the old one.
 */
using Microsoft.Extensions.Logging;
using Elrenex.Core.Download.Exceptions;

namespace Elrenex.Core.Download;

/// <summary>
/// Downloads a file as one stream with a plain GET, for SegmentCount 1. It honours Timeout,
/// RequestConfiguration, MaxTryAgainOnFailover, BufferBlockSize and MaximumBytesPerSecond.
/// </summary>
public class SingleHttpFileDownloadClient : BaseHttpFileDownloadClient
{
    /// <summary>
    /// Shared by every run of this client. Each run links to whatever source is here when it
    /// starts, and CancelDownload replaces it rather than leaving a cancelled source in place.
    /// </summary>
    private CancellationTokenSource _cancellation = new();

    public SingleHttpFileDownloadClient(HttpClient? httpClient = null, ILogger<SingleHttpFileDownloadClient>? logger = null) : base(httpClient, logger)
    {
    }

    /// <summary>
    /// Cancels every download of this client that is running now; later downloads are not
    /// affected.
    /// </summary>
    public override void CancelDownload(string? reason = null)
    {
        if (_disposed)
        {
            _logger?.LogWarning("Cannot cancel download - client is disposed");
            return;
        }

        _logger?.LogInformation("Cancelling download operation. Reason: {Reason}", reason ?? "No reason provided");
        // Exchange installs the fresh source before the old one is cancelled, so a run starting
        // afterwards links to a live token, while runs linked to the old token are cancelled.
        Interlocked.Exchange(ref _cancellation, new CancellationTokenSource()).Cancel();
    }

    public override Operation MakeDownload(string sourceUrl, DownloadDestination destination, Options? options = null)
    {
        if (string.IsNullOrWhiteSpace(sourceUrl))
        {
            _logger?.LogError("Source URL cannot be null or empty");
            throw new ArgumentException("Source URL cannot be null or empty", nameof(sourceUrl));
        }

        if (destination == null)
        {
            _logger?.LogError("Destination cannot be null");
            throw new ArgumentNullException(nameof(destination));
        }

        options ??= new Options();
        // The path is resolved and its folder created when the operation is built, not when it
        // runs, so these can throw from MakeDownload itself.
        var destinationPath = destination.ResolveFilePath(sourceUrl);

        var destDir = Path.GetDirectoryName(destinationPath);
        if (!string.IsNullOrEmpty(destDir))
            Directory.CreateDirectory(destDir);

        _logger?.LogInformation("Creating single-stream download operation for URL: {SourceUrl} to destination: {DestinationPath}", sourceUrl, destinationPath);

        // Declared before it is assigned so the delegate can capture the variable and reach this
        // Operation's Notify methods when it runs.
        Operation operation = null!;
        operation = new Operation(options,
            async (cancellationToken, progress) =>
            {
                // As in the segmented client, each run has its own HttpClient so that the
                // operation's Timeout applies, and the handlers are attached for this run only.
                using var client = new HttpClient() { Timeout = options.Timeout };
                // The run stops if either the caller's token or a CancelDownload on this client
                // fires; _cancellation is read once, at run start.
                using var linked = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _cancellation.Token);
                DownloadStarted += operation.NotifyDownloadStarted;
                SegmentDownloadProgressChanged += operation.NotifySegmentDownloadProgressChanged;
                DownloadCompleted += operation.NotifyDownloadCompleted;
                MetaDataDetermined += operation.NotifyMetaDataDetermined;
                try
                {
                    await DownloadAsync(sourceUrl, destinationPath, options, progress, linked.Token, client);
                }
                catch (Exception ex)
                {
                    _logger?.LogError(ex, "Error during single-stream download operation for URL: {SourceUrl}", sourceUrl);
                    throw;
                }
                finally
                {
                    // The handlers are removed in finally, so a finished run stops forwarding
                    // events whether it succeeded, failed or was cancelled.
                    DownloadStarted -= operation.NotifyDownloadStarted;
                    SegmentDownloadProgressChanged -= operation.NotifySegmentDownloadProgressChanged;
                    DownloadCompleted -= operation.NotifyDownloadCompleted;
                    MetaDataDetermined -= operation.NotifyMetaDataDetermined;
                }
            });

        return operation;
    }

    private async Task DownloadAsync(string url, string destinationPath, Options options, IProgress<float> progress, CancellationToken cancellationToken, HttpClient client)
    {
        using var request = new HttpRequestMessage(HttpMethod.Get, url);
        options.RequestConfiguration?.Invoke(request);
        // ResponseHeadersRead returns once the headers arrive, so the body is streamed below
        // rather than buffered in memory first.
        using var response = await SendWithRetriesAsync(request, options.MaxTryAgainOnFailover, HttpCompletionOption.ResponseHeadersRead, client);

        // -1 marks an unknown size when the server sends no Content-Length; the 1 passed to
        // Metadata is the single stream.
        var totalSize = response.Content.Headers.ContentLength ?? -1;
        OnMetaDataDetermined(new Metadata(totalSize, 1));
        // Resets the byte counter so a repeated run counts from zero.
        Interlocked.Exchange(ref _totalBytesDownloaded, 0);
        OnDownloadStarted();

        // FileMode.Create truncates any existing file; FileShare.Read lets other readers open it
        // while it is written.
        await using var fileStream = new FileStream(destinationPath, FileMode.Create, FileAccess.Write, FileShare.Read);
        await using var responseStream = await response.Content.ReadAsStreamAsync(cancellationToken);

        // A BufferBlockSize of zero or less still gives a one-byte buffer; an empty buffer would
        // make ReadAsync return 0 and end the loop at once.
        var buffer = new byte[Math.Max(1, options.BufferBlockSize)];
        int bytesRead;
        while ((bytesRead = await responseStream.ReadAsync(buffer, 0, buffer.Length, cancellationToken)) > 0)
        {
            await fileStream.WriteAsync(buffer, 0, bytesRead, cancellationToken);
            // Example: totalSize 1000 and reads of 400 then 600 report 0.4 and then 1.0.
            var downloaded = Interlocked.Add(ref _totalBytesDownloaded, bytesRead);
            // Without a Content-Length the size is unknown, and progress is only reported at the end.
            if (totalSize > 0)
            {
                progress.Report((float)downloaded / totalSize);
                // Segment index 0, since the whole file is one stream.
                OnSegmentDownloadProgressChanged(0, (float)downloaded / totalSize);
            }

            if (options.MaximumBytesPerSecond != null)
            {
                // The pause follows each block and uses the token, so cancelling also ends a
                // throttling wait.
                var delay = CalculateDelay(bytesRead, options.MaximumBytesPerSecond.Value);
                if (delay > 0)
                    await Task.Delay(delay, cancellationToken);
            }
        }

        // Covers both an unknown size and a zero Content-Length, where no progress was reported in
        // the loop.
        if (totalSize <= 0)
            progress.Report(1f);
        // Raised only after every byte is written; an exception or cancellation skips it.
        OnDownloadCompleted();
        _logger?.LogInformation("File successfully downloaded to: {DestinationPath}", destinationPath);
    }
}
