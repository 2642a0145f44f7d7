/*
 * Downloads one HTTP resource by splitting it into byte ranges that run as concurrent jobs on a
 * shared JobManager, each job writing its range straight into the destination file at its own
 * offset. MakeDownload wraps one run in an Operation: the run probes the server, loads or creates
 * a ".dlmeta" JSON sidecar holding total size, segment count and completed segments, then
 * StartMultiSegmentDownloadAsync enqueues one DownloadSegmentAsync job per unfinished segment and
 * waits for all of them. Finished segments are recorded in the sidecar as they finish, so a
 * resumed run skips them, and the sidecar is deleted only after every job ends without
 * cancellation. The job manager, the last source URL and the byte counter are fields shared by
 * every run on one client.
 */
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Microsoft.Extensions.Logging;
using Elrenex.Core.Jobs;
using Elrenex.Core.Download.Exceptions;

namespace Elrenex.Core.Download;

public class SegmentHttpFileDownloadClient : BaseHttpFileDownloadClient
{
    /// <summary>
    /// Created by the first run and reused by later ones; Dispose releases it and sets it back to
    /// null. Until a run has created it, CancelDownload and CancelSegment do nothing.
    /// </summary>
    private JobManager? _jobManager;
    /// <summary>
    /// Segment jobs finish concurrently, so adding to CompletedSegments and rewriting the sidecar
    /// must happen one job at a time.
    /// </summary>
    private readonly object _metaFileLock = new();
    /// <summary>
    /// Overwritten at the start of every run and read by CancelSegment, so only segments of the
    /// most recent run can be cancelled by index.
    /// </summary>
    private string? _sourceUrl;

    public SegmentHttpFileDownloadClient(HttpClient? httpClient = null, ILogger<SegmentHttpFileDownloadClient>? logger = null) : base(httpClient, logger)
    {
    }

    public override void CancelDownload(string? reason = null)
    {
        if (_disposed)
        {
            _logger?.LogWarning("Cannot cancel download - client is disposed");
            return;
        }

        _logger?.LogInformation("Cancelling download operation. Reason: {Reason}", reason ?? "No reason provided");
        
        // Stops every job held by the manager, which covers all segments of any run still going on
        // this client.
        _jobManager?.StopAllJobs();
    }

    /// <summary>
    /// Cancels a specific segment download by its index
    /// </summary>
    /// <param name="segmentIndex">Index of the segment to cancel</param>
    /// <param name="reason">Optional reason for cancellation</param>
    public void CancelSegment(int segmentIndex, string? reason = null)
    {
        if (_disposed)
        {
            _logger?.LogWarning("Cannot cancel segment - client is disposed");
            return;
        }

        _logger?.LogInformation("Cancelling segment {SegmentIndex}. Reason: {Reason}", segmentIndex, reason ?? "No reason provided");
        
        // The job key is built as in StartMultiSegmentDownloadAsync, from the URL and the segment index.
        var jobKey = Utils.GenerateSHA256Hash(_sourceUrl + segmentIndex.ToString());
        _jobManager?.CancelJob(jobKey);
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
        // The parent directory is created now, when the operation is built, not when it runs; an
        // empty directory name means a bare file name in the working directory.
        var destinationPath = destination.ResolveFilePath(sourceUrl);
        
        var destDir = Path.GetDirectoryName(destinationPath);
        if (!string.IsNullOrEmpty(destDir))
            Directory.CreateDirectory(destDir);

        // For example, "video.mp4" keeps its progress in "video.mp4.dlmeta" next to it.
        var metadataPath = destinationPath + ".dlmeta";

        _logger?.LogInformation("Creating multi-segment download operation for URL: {SourceUrl} to destination: {DestinationPath}", sourceUrl, destinationPath);

        try
        {
            // Declared before assignment so the run delegate can refer to the operation it belongs
            // to.
            Operation operation = null!;
            operation = new Operation(options, 
                async (cancellationToken, progress) => 
                {
                    // A new HttpClient is made for each run of the operation so that the operation's
                    // Timeout applies. The run disposes it when it ends, whether it succeeds or fails,
                    // and a resumed run makes its own.
                    var client = new HttpClient()
                    {
                        Timeout = options.Timeout
                    };

                    // The handlers are attached to the client's events for this run only, so an
                    // operation receives the events of its own downloads and not of later ones.
                    DownloadStarted += operation.NotifyDownloadStarted;
                    SegmentDownloadProgressChanged += operation.NotifySegmentDownloadProgressChanged;
                    DownloadCompleted += operation.NotifyDownloadCompleted;
                    MetaDataDetermined += operation.NotifyMetaDataDetermined;
                    try
                    {
                        // Metadata must exist before any job starts, because it supplies the size,
                        // the segment boundaries and the list of segments to skip.
                        var metadata = await PrepareMetadataAsync(sourceUrl, destinationPath, options, metadataPath, client);
                        OnMetaDataDetermined(metadata);
                        await StartMultiSegmentDownloadAsync(sourceUrl, destinationPath, options, metadata, metadataPath, cancellationToken, progress, client);
                    }
                    catch (Exception ex)
                    {
                        _logger?.LogError(ex, "Error during multi-segment download operation for URL: {SourceUrl}", sourceUrl);
                        // Rethrowing lets the operation see the failure, and the finally block
                        // still disposes the client and detaches the handlers.
                        throw;
                    }
                    finally
                    {
                        client?.Dispose();
                        DownloadStarted -= operation.NotifyDownloadStarted;
                        SegmentDownloadProgressChanged -= operation.NotifySegmentDownloadProgressChanged;
                        DownloadCompleted -= operation.NotifyDownloadCompleted;
                        MetaDataDetermined -= operation.NotifyMetaDataDetermined;
                    }
                });

            return operation;
        }
        catch (Exception e)
        {
            _logger?.LogError(e, "Failed to create multi-segment download operation for URL: {SourceUrl}", sourceUrl);
            // Only a failure while constructing the Operation lands here; failures inside the run
            // surface when the operation runs.
            throw new DownloadRequestException($"Failed to create multi-segment download operation for URL: {sourceUrl}", e);
        }
    }

    private async Task StartMultiSegmentDownloadAsync(string sourceUrl, string destinationPath, Options options, Metadata metadata, string metadataPath, CancellationToken cancellationToken, IProgress<float>? progress = null, HttpClient? client = null)
    {
        try
        {
            _logger?.LogInformation("StartMultiSegmentDownloadAsync called with progress: {ProgressNotNull}", progress != null);
            
            _sourceUrl = sourceUrl;
            // Reset total bytes downloaded counter for this operation
            Interlocked.Exchange(ref _totalBytesDownloaded, 0);

            // Raised after the counter reset and before the file is opened, so listeners hear of
            // the start even if opening the file fails.
            OnDownloadStarted();

            // OpenOrCreate keeps bytes already written by an earlier run, and FileShare.ReadWrite
            // lets each segment job open its own write stream while this one stays open until the
            // method returns.
            await using var fileStream = new FileStream(
                destinationPath,
                FileMode.OpenOrCreate,
                FileAccess.Write,
                FileShare.ReadWrite);

            // Presizing lets every segment seek to its offset at once; a longer existing file is
            // cut to the reported size.
            fileStream.SetLength(metadata.TotalSize);

            // Initialize JobManager if not already initialized
            if (_jobManager == null)
            {
                // These settings apply only when the manager is first created, so later runs keep
                // the first run's limits. With 4 processors up to 4 jobs run at once; with 16, the
                // cap of 8 applies.
                var maxConcurrentJobs = Math.Min(Environment.ProcessorCount, 8); // Reasonable default
                var config = new JobManagerConfig
                {
                    MaxConcurrentJobs = maxConcurrentJobs,
                    MaxRetryAttempts = 3,
                    MaxCompletedJobsHistory = 1000,
                    MaxFailedJobsHistory = 100
                };
                _jobManager = new JobManager(config, null);
                _logger?.LogInformation("Created new JobManager with MaxConcurrentJobs: {MaxConcurrentJobs}", maxConcurrentJobs);
            }
            if(metadata.SegmentCount == null)
                throw new DownloadRequestException("Segment count is not determined");
            // Integer division; the last segment takes the remainder. With 1000 bytes and 3
            // segments the size is 333, giving ranges 0-332, 333-665 and 666-999.
            var segmentSize = metadata.TotalSize / metadata.SegmentCount.Value;
            
            _logger?.LogInformation("Download segments info - Total segments: {SegmentCount}, Total size: {TotalSize}, Segment size: {SegmentSize}", 
                metadata.SegmentCount.Value, metadata.TotalSize, segmentSize);
            _logger?.LogInformation("Creating segments for destination: '{DestinationPath}'", destinationPath);

            
            for (var parallelIndex = 0; parallelIndex < metadata.SegmentCount; parallelIndex++)
            {   
                // A copy per iteration, because the for variable is shared across iterations and
                // the job and progress closures run later.
                var segmentIndex = parallelIndex;
                var start = segmentIndex * segmentSize;
                // Ends are inclusive, matching the HTTP Range header, so a segment covers end -
                // start + 1 bytes.
                var end = segmentIndex == metadata.SegmentCount.Value - 1
                    ? metadata.TotalSize - 1
                    : start + segmentSize - 1;

                // On a resume, segments recorded as done are reported at full progress and are not
                // enqueued again. Their bytes count as downloaded, so the overall progress of a
                // resumed run reaches 1.
                if (options.EnableResume && metadata.CompletedSegments.Any(x => x == segmentIndex))
                {
                    Interlocked.Add(ref _totalBytesDownloaded, end - start + 1);
                    OnSegmentDownloadProgressChanged(segmentIndex, 1);
                    _logger?.LogDebug("Segment {SegmentIndex} already completed. Skipping...", segmentIndex);
                    continue;
                }

                // Generate unique JobKey for each segment
                var jobKey = Utils.GenerateSHA256Hash(sourceUrl + segmentIndex.ToString());
                
                // Create job for segment download
                var jobConfig = new JobConfig
                {
                    JobKey = jobKey,
                    JobName = $"Segment {segmentIndex}",
                    Priority = 0,
                    Timeout = null
                };

                // The job is given the token from the job manager, not the operation's token.
                // Stopping or cancelling happens through _jobManager, as in CancelDownload and
                // CancelSegment; the operation's token stops the jobs below.
                var job = _jobManager.CreateJob(async (jobProgress, jobCancellationToken) =>
                {
                    // The job delegate must return a result; segment jobs have none, so the work
                    // is done through side effects on the file and metadata.
                    await DownloadSegmentAsync(sourceUrl, destinationPath, start, end, options, metadata, metadataPath, segmentIndex, progress, jobCancellationToken, client);
                    return null;
                }, jobConfig);

                // Set up progress reporting for individual segment
                job.Progress += (percentage) =>
                {
                    // Forwards the job manager's progress value for this segment as is;
                    // DownloadSegmentAsync also reports its own byte fraction through the same
                    // event.
                    OnSegmentDownloadProgressChanged(segmentIndex, percentage);
                };

                // Enqueue the job
                _jobManager.EnqueueJob(job);
                _logger?.LogInformation("Job enqueued for segment {SegmentIndex} - JobKey: {JobKey}", segmentIndex, jobKey);
            }

            // Cancelling the operation (its caller's token, Pause or Stop) stops the segment jobs,
            // and the run then ends as cancelled, keeping the metadata file for a resume.
            using var stopJobs = cancellationToken.Register(() => _jobManager?.StopAllJobs());

            // Wait for all jobs to complete
            await Task.Delay(100);
            _logger?.LogInformation("Waiting for all jobs to complete");
            // Waits on every job the manager holds, including stopped ones; segments skipped on
            // resume were never enqueued.
            await _jobManager.WaitForAllJobsToComplete();
            _logger?.LogInformation("All jobs completed");
            // After a cancellation the jobs end as stopped, so this throw keeps the sidecar and
            // skips the completion event, leaving the run resumable.
            cancellationToken.ThrowIfCancellationRequested();

            // Clean up metadata file after successful completion
            if (File.Exists(metadataPath))
            {
                // The sidecar is removed only here, once every segment has finished.
                File.Delete(metadataPath);
            }

            OnDownloadCompleted();
            _logger?.LogInformation("File successfully downloaded to: {DestinationPath}", destinationPath);
        }
        catch (OperationCanceledException ex)
        {
            _logger?.LogWarning("Multi-segment download was canceled for URL: {SourceUrl}", sourceUrl);
            // Cancellation reaches the caller as DownloadRequestException too; the inner
            // OperationCanceledException is what tells it apart from a failure.
            throw new DownloadRequestException($"Multi-segment download was canceled for URL: {sourceUrl}", ex);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "An error occurred during multi-segment download for URL: {SourceUrl}", sourceUrl);
            throw new DownloadRequestException($"An error occurred during multi-segment download for URL: {sourceUrl}", ex);
        }
    }

    /// <summary>
    /// Streams one inclusive byte range into the shared file, reports both overall and per-segment
    /// progress, and marks the segment done in the sidecar only after its stream ends.
    /// </summary>
    private async Task DownloadSegmentAsync(string url, string destinationPath, long start, long end, Options options, Metadata metadata, string metadataPath, int segmentIndex, IProgress<float>? progress, CancellationToken cancellationToken, HttpClient? client = null)
    {
        _logger?.LogInformation("DownloadSegmentAsync called for segment {SegmentIndex}", segmentIndex);
        _logger?.LogInformation("Destination path received: '{DestinationPath}'", destinationPath);

        using var request = new HttpRequestMessage(HttpMethod.Get, url);
        var totalBytesRead = 0L;
        try
        {
            // Sets the header to bytes=start-end; with a single segment this asks for the whole
            // file.
            request.Headers.Range = new RangeHeaderValue(start, end);
            // Runs after the Range header is set, so a configuration callback can change or remove
            // it.
            options.RequestConfiguration?.Invoke(request);

            // Only headers are awaited here; the body is read in chunks below so it is never held
            // whole in memory.
            using var response = await SendWithRetriesAsync(request, options.MaxTryAgainOnFailover, HttpCompletionOption.ResponseHeadersRead, client);

            _logger?.LogInformation("Opening file stream for writing: {DestinationPath}", destinationPath);
            
            // Each segment opens its own stream on the same file, which the ReadWrite sharing in
            // StartMultiSegmentDownloadAsync permits.
            await using var fileStream = new FileStream(
                destinationPath,
                FileMode.OpenOrCreate,
                FileAccess.Write,
                FileShare.ReadWrite);

            fileStream.Seek(start, SeekOrigin.Begin);
            _logger?.LogInformation("File stream opened and positioned at {Start}", start);

            await using var responseStream = await response.Content.ReadAsStreamAsync();

            // For example, a block size of 4 KB becomes 8 KB and 1 MB becomes 256 KB.
            var bufferSize = Math.Clamp(options.BufferBlockSize, 8 * 1024, 256 * 1024);
            var buffer = new byte[bufferSize];

            int bytesRead;
            // The loop runs until the response body ends; the number of bytes written is not
            // compared with the segment's length.
            while ((bytesRead = await responseStream.ReadAsync(buffer, 0, buffer.Length, cancellationToken)) > 0)
            {
                _logger?.LogDebug("Writing {BytesRead} bytes to file", bytesRead);
                
                await fileStream.WriteAsync(buffer, 0, bytesRead, cancellationToken);
                totalBytesRead += bytesRead;

                _logger?.LogDebug("Total bytes written so far: {TotalBytesRead}", totalBytesRead);

                // The counter is shared by all segments, so this is an overall fraction: 500 of
                // 1000 bytes across all segments gives 0.5.
                var progressPercentage = (float)Interlocked.Add(ref _totalBytesDownloaded, bytesRead) / metadata.TotalSize;
                
                if (progress != null) 
                {
                    progress.Report(progressPercentage);
                    _logger?.LogInformation("Progress reported: {ProgressPercentage:P2} for segment {SegmentIndex}", progressPercentage, segmentIndex);
                }
                else 
                {
                    _logger?.LogInformation("Progress is null for segment {SegmentIndex}", segmentIndex);
                }
                
                // Fraction of this segment alone: 111 bytes read of a 333-byte segment gives about
                // 0.33.
                OnSegmentDownloadProgressChanged(segmentIndex, 1.0f * totalBytesRead / (end - start + 1));

                if (options.MaximumBytesPerSecond != null)
                {
                    // The delay is worked out from this chunk's size and the limit, and the wait
                    // is cut short if the job is cancelled.
                    var delay = CalculateDelay(bytesRead, options.MaximumBytesPerSecond.Value);
                    if (delay > 0)
                        await Task.Delay(delay, cancellationToken);
                }
            }

            // Reached only after the whole body is written; a segment broken off midway is not
            // recorded and is downloaded again in full.
            lock (_metaFileLock)
            {
                metadata.CompletedSegments.Add(segmentIndex);
                SaveMetadata(metadata, metadataPath);
            }

            _logger?.LogDebug("Segment {SegmentIndex} completed.", segmentIndex);
        }
        catch
        {
            // A failed attempt's bytes no longer count: a retry or a resume downloads the whole
            // segment again.
            Interlocked.Add(ref _totalBytesDownloaded, -totalBytesRead);
            throw;
        }
        finally
        {
            request.Dispose();
        }
    }
    

    private async Task<Metadata> PrepareMetadataAsync(string sourceUrl, string destinationPath, Options options, string metadataPath, HttpClient client)
    {
        // The probe decides whether ranges can be used and gives the total size that every segment
        // boundary is based on.
        var serverSupportInfo = await GetServerDownloadSupportedInfoAsync(sourceUrl, options, client);

        if (!serverSupportInfo.IsRangeDownloadSupported)
        {
            _logger?.LogInformation("Server does not support Range download. Using a single segment.");
            // Changes the Options object itself, so the value stays 1 for later runs that use the
            // same options.
            options.SegmentCount = 1;
        }

        var totalSize = serverSupportInfo.TotalBytes;
        
        Metadata? metadata = null;
        if (options.EnableResume && File.Exists(metadataPath))
        {
            metadata = LoadMetadata(metadataPath);
            // A sidecar from a different file size would put completed segments at the wrong
            // offsets, so it is discarded and every segment is downloaded again.
            if (metadata != null && metadata.TotalSize != totalSize)
            {
                _logger?.LogWarning("File size mismatch. Ignoring metadata and starting fresh.");
                metadata = null;
            }
        }

        if (metadata == null)
        {
            // Saved at once so the sidecar exists from the run's start and a later resume can find
            // it.
            metadata = new Metadata(totalSize, options.SegmentCount);
            SaveMetadata(metadata, metadataPath);
        }

        // Update metadata with optimal segment count if not specified
        if (metadata.SegmentCount == null)
        {
            // Done after loading, so a sidecar saved without a count also gets one before segments
            // are laid out.
            metadata.SegmentCount = CalculateOptimalSegmentCount(totalSize, options);
            SaveMetadata(metadata, metadataPath);
        }

        return metadata;
    }

    private int CalculateOptimalSegmentCount(long totalFileSize, Options options)
    {
        // With a 100 MB file, a 10 MB optimal size, at least 2 and at most 8 segments: 100/10 =
        // 10, max(2, 10) = 10, min(8, 10) = 8. A 5 MB file gives 0, raised to 2.
        return (int)Math.Min(
            options.MaxSegmentsPerServer,
            Math.Max(options.MinSegments,
                totalFileSize / options.OptimalSegmentSize));
    }

    private void SaveMetadata(Metadata metadata, string metadataPath)
    {
        // Rewrites the whole file on every call rather than appending.
        File.WriteAllText(metadataPath, JsonConvert.SerializeObject(metadata));
    }

    private Metadata? LoadMetadata(string metadataPath)
    {
        if (!File.Exists(metadataPath))
            return null;

        // A sidecar containing JSON null yields null here, which PrepareMetadataAsync treats as no
        // sidecar and replaces.
        return JsonConvert.DeserializeObject<Metadata>(File.ReadAllText(metadataPath));
    }

    protected override void Dispose(bool disposing)
    {
        // Managed members are released only on an explicit Dispose, not from a finalizer.
        if (!disposing)
            return;

        lock (_disposalLock)
        {
            // Checked under the lock so that two concurrent Dispose calls release the resources
            // only once.
            if (_disposed)
                return;

            _logger?.LogDebug("Disposing SegmentHttpFileDownloadClient");
            
            _client?.Dispose();
            _jobManager?.Dispose();
            _jobManager = null;
            
            _disposed = true;
        }
    }
}
