/*
 * Runs one download delegate as a pausable operation. StartAsync creates a cancellation source
 * linked to the caller's token and passes its token and a progress wrapper to the delegate, then
 * awaits it. The wrapper forwards each value to the optional user progress and to
 * DownloadProgressChanged. Pause and Stop cancel that shared source under _operationLock. Resume
 * replaces the source and runs the delegate again through Start. Failures and cancellations
 * surface as DownloadRequestException.
 */
using Microsoft.Extensions.Logging;
using Elrenex.Core.Download.Exceptions;

namespace Elrenex.Core.Download;

public class Operation
{
    private CancellationTokenSource? _cancellationTokenSource;
    private Task? _downloadTask;
    private readonly Func<CancellationToken, IProgress<float>, Task> _downloadAction;
    private readonly IProgress<float>? _progress;
    private readonly Options _options;
    private readonly ILogger<Operation> _logger;
    /// <summary>
    /// Blocks a second start. It is set under the lock and cleared only by Resume, so it stays true
    /// after a run finishes or fails.
    /// </summary>
    private volatile bool _isStarted;
    private readonly object _operationLock = new();

    public event Action? DownloadStarted;
    public event Action<int, float>? SegmentDownloadProgressChanged;
    public event Action<float>? DownloadProgressChanged;
    public event Action? DownloadCompleted;
    public event Action<Metadata>? MetaDataDetermined;


    /// <summary>
    /// The Notify methods let code outside this class raise the events; each does nothing when no
    /// handler is subscribed.
    /// </summary>
    public void NotifyDownloadStarted()
    {
        DownloadStarted?.Invoke();
    }

    public void NotifySegmentDownloadProgressChanged(int segmentIndex, float progress)
    {
        SegmentDownloadProgressChanged?.Invoke(segmentIndex, progress);
    }

    public void NotifyDownloadProgressChanged(float progress)
    {
        DownloadProgressChanged?.Invoke(progress);
    }

    public void NotifyDownloadCompleted()
    {
        DownloadCompleted?.Invoke();
    }

    public void NotifyMetaDataDetermined(Metadata metadata)
    {
        MetaDataDetermined?.Invoke(metadata);
    }

    // Properties to access download state; after Start or Resume, Task is the whole run
    public Task? Task => _downloadTask;
    public Options Options => _options;

    public Operation(Options options, Func<CancellationToken, IProgress<float>, Task> downloadAction, 
        ILogger<Operation>? logger = null, IProgress<float>? progress = null)
    {
        _options = options ?? throw new ArgumentNullException(nameof(options));
        _downloadAction = downloadAction ?? throw new ArgumentNullException(nameof(downloadAction));
        // A LoggerFactory with no providers added yields a logger that writes nowhere, so logging
        // calls work without a supplied logger.
        _logger = logger ?? new LoggerFactory().CreateLogger<Operation>();
        _progress = progress;
    }

    /// <summary>
    /// A null token becomes CancellationToken.None. Only the first call proceeds; later calls log a
    /// warning and return until Resume resets the flag.
    /// </summary>
    public async Task StartAsync(CancellationToken? cancellationToken = default)
    {
        lock (_operationLock)
        {
            if (_isStarted)
            {
                _logger.LogWarning("Download operation has already been started");
                return;
            }
            _isStarted = true;

            // Create the cancellation token source inside the lock, so a Pause or Stop right
            // after the start finds it
            _cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(
                cancellationToken ?? CancellationToken.None);
        }

        try
        {
            _logger.LogInformation("Starting download operation");
            
            // Trigger download started event
            DownloadStarted?.Invoke();

            // Wrap the progress reporting to trigger events
            var progressWrapper = new Progress<float>(progressValue =>
            {
                // Progress<T> posts this callback to the SynchronizationContext captured at
                // construction, or to the thread pool, so events may fire later and on another
                // thread.
                _logger.LogDebug("Operation progress wrapper called with: {ProgressValue:P2}", progressValue);
                
                // Report to any custom progress handler the user provided
                _progress?.Report(progressValue);
                
                // Trigger the DownloadProgressChanged event
                DownloadProgressChanged?.Invoke(progressValue);
                _logger.LogDebug("DownloadProgressChanged event triggered");
            });

            // Execute the download action with the wrapped progress reporting
            _logger.LogDebug("Progress wrapper created, calling _downloadAction");
            // The task is stored before the await so the Task property shows the running action;
            // Start replaces it with the outer run while that run is pending.
            _downloadTask = _downloadAction(_cancellationTokenSource.Token, progressWrapper);
            await _downloadTask;

            _logger.LogInformation("Download operation completed successfully");
            
            // Trigger the DownloadCompleted event
            DownloadCompleted?.Invoke();
        }
        catch (OperationCanceledException ex)
        {
            _logger.LogWarning(ex, "Download operation was canceled");
            // TaskCanceledException derives from OperationCanceledException, so Pause, Stop and a
            // cancelled caller token all end here; DownloadCompleted is not raised.
            throw new DownloadRequestException("Download operation was canceled", ex);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Download operation failed: {ErrorMessage}", ex.Message);
            throw new DownloadRequestException($"Download operation failed: {ex.Message}", ex);
        }
    }

    public void Start()
    {
        _logger.LogInformation("Starting download operation synchronously");
        // The returned task is not awaited here; the Task property holds it, so the caller can
        // await it and learn whether the download failed. A call while already started returns a
        // completed task and leaves the running one in place.
        var run = StartAsync();
        // StartAsync runs synchronously up to its first incomplete await. A pending or faulted run
        // is kept; if the action completed at once, the action's own task stays.
        if (!run.IsCompletedSuccessfully)
            _downloadTask = run;
    }

    public void Pause()
    {
        lock (_operationLock)
        {
            // Pause and Stop behave the same: each cancels the shared source, so the action sees
            // its token cancelled; a missing or already cancelled source is only logged.
            if (_cancellationTokenSource == null || _cancellationTokenSource.IsCancellationRequested)
            {
                _logger.LogWarning("Cannot pause download operation - no active cancellation token source");
                return;
            }

            _logger.LogInformation("Pausing download operation");
            _cancellationTokenSource.Cancel();
        }
    }

    public void Resume()
    {
        lock (_operationLock)
        {
            // Only a cancelled source counts as paused; a null or still active source makes this a
            // logged no-op.
            if (_cancellationTokenSource?.IsCancellationRequested != true)
            {
                _logger.LogWarning("Cannot resume download operation - operation is not paused");
                return;
            }

            _logger.LogInformation("Resuming download operation");
            _cancellationTokenSource = new CancellationTokenSource();
            _isStarted = false;
            // C# lock is re-entrant, so StartAsync's lock succeeds on this thread. It links a
            // fresh source to CancellationToken.None, so the rerun stops following the first
            // start's token.
            Start();
        }
    }

    public void Stop()
    {
        lock (_operationLock)
        {
            if (_cancellationTokenSource == null || _cancellationTokenSource.IsCancellationRequested)
            {
                _logger.LogWarning("Cannot stop download operation - no active cancellation token source");
                return;
            }

            _logger.LogInformation("Stopping download operation");
            _cancellationTokenSource.Cancel();
        }
    }
}
