/*
 * Turns typed download requests into jobs on an IJobManager, with duplicate requests sharing one
 * job and each request type run by its own registered handler factory. Enqueue hashes the
 * request's key and returns the job ID already held for that hash in _activeDownloads if there is
 * one. Otherwise it creates a job whose body calls ProcessRequestAsync, attaches handlers that
 * turn job events into download events and clear the hash when the job completes or fails, and
 * enqueues the job. ProcessRequestAsync picks the factory by the request's static type, checks the
 * handler's base class and calls HandleRequestAsync through reflection, returning its Result as
 * the job result; the factory is looked up only when the job runs. The wait, status, result and
 * cancel methods pass through to the job manager, and the string overloads hash a raw request key
 * the same way Enqueue does so that they hit the job's JobKey.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.Extensions.Logging;

using Elrenex.Core.Download.Exceptions;
using Elrenex.Core.Download.Request;
using Elrenex.Core.Jobs;

namespace Elrenex.Core.Download;

/// <summary>
/// Keeps two registries: handler factories keyed by request type, and the hashes of downloads in
/// flight mapped to their job IDs. All scheduling, waiting and job state belong to the injected
/// IJobManager.
/// </summary>
public class DownloadManager : IDownloadManager
{
    private readonly IJobManager _jobManager;
    private readonly ILogger<DownloadManager> _logger;
    /// <summary>
    /// Keyed by the exact generic argument TRequest, not by the runtime type of the request object.
    /// Both RegisterRequestHandlerFactory overloads write it, and ProcessRequestAsync and
    /// IsHandlerFactoryRegistered read it without taking the lock. Each job run calls the stored
    /// factory once and uses whatever instance it returns.
    /// </summary>
    private readonly ConcurrentDictionary<Type, Func<object>> _requestHandlerFactories = new();

    // Flattened deduplication tracking: RequestKey -> JobId
    private readonly ConcurrentDictionary<string, int> _activeDownloads = new();

    // Track disposal state
    private volatile bool _disposed = false;
    /// <summary>
    /// Serializes the two registration overloads, so the overwrite in one and the TryAdd in the
    /// other cannot interleave for the same type.
    /// </summary>
    private readonly object _handlerRegistryLock = new object();
    /// <summary>
    /// Makes the lookup, job creation, TryAdd and EnqueueJob in Enqueue a single step per caller.
    /// Because of this, two concurrent Enqueue calls with the same key cannot both miss the
    /// dictionary and create two jobs. The Completed and Error handlers remove entries without
    /// taking this lock and rely on ConcurrentDictionary alone.
    /// </summary>
    private readonly object _deduplicationLock = new object();

    /// <summary>
    /// jobManager is required. When no logger is given, a LoggerFactory with no providers is
    /// created, so every log call in this class is discarded.
    /// </summary>
    public DownloadManager(IJobManager jobManager,
                           ILogger<DownloadManager>? logger = null)
    {
        _jobManager = jobManager ?? throw new ArgumentNullException(nameof(jobManager));
        _logger = logger ?? new LoggerFactory().CreateLogger<DownloadManager>();
    }


    /// <summary>
    /// DownloadStarted, DownloadProgressChanged, DownloadCompleted and DownloadFailed are raised
    /// from handlers attached to each job in Enqueue, so they fire on whatever thread the job
    /// raises its events. DownloadCancelled is raised by CancelDownload on the caller's thread.
    /// </summary>
    public event Action<int>? DownloadStarted;
    public event Action<int, float>? DownloadProgressChanged;
    /// <summary>
    /// The shown code raises this only with true and an empty string, from the job's Completed
    /// handler.
    /// </summary>
    public event Action<int, bool, string?>? DownloadCompleted;
    /// <summary>
    /// Carries the job ID, the job name or an empty string, and the exception's full ToString text.
    /// </summary>
    public event Action<int, string, string?>? DownloadFailed;
    /// <summary>
    /// Raised only by the CancelDownload overloads, and only after the job manager reports that the
    /// cancel succeeded, using the name captured before cancelling.
    /// </summary>
    public event Action<int, string>? DownloadCancelled;

    public JobStatistics Statistics => _jobManager.Statistics;

    /// <summary>
    /// Every successful path returns a job ID: either the one already stored for this key's hash or
    /// that of the newly created job. ObjectDisposedException and ArgumentNullException are thrown
    /// before the try and reach the caller unchanged. Failures while the job runs do not surface
    /// here; they go to the job's Error event and to its waiters.
    /// </summary>
    public int Enqueue<TRequest>(TRequest request, DuplicationEnqueuePolicy duplicationEnqueuePolicy = DuplicationEnqueuePolicy.NoDuplicate)
        where TRequest : IDownloadRequest
    {
        // _disposed is checked by Enqueue, by every WaitAsync overload and by the cancel, status,
        // running, completed and result methods. The registration methods,
        // IsHandlerFactoryRegistered, WaitForAllDownloadsToComplete, StopAllDownloads,
        // SetMaxConcurrentJobs, GetJobById and Statistics do not check it.
        if (_disposed)
        {
            _logger.LogError("Cannot enqueue request on disposed DownloadManager");
            throw new ObjectDisposedException(nameof(DownloadManager));
        }

        if (request == null)
        {
            _logger.LogError("Download request cannot be null");
            throw new ArgumentNullException(nameof(request));
        }

        try
        {
            // The raw key identifies the download, and a whitespace-only key is rejected like an
            // empty one. Only the key string is hashed, not the request type, so two request types
            // that return the same key share one job.
            var requestKeyValue = request.GetRequestKey();
            if (string.IsNullOrWhiteSpace(requestKeyValue))
            {
                _logger.LogError("Request key cannot be null or empty for request type {RequestType}",
                    typeof(TRequest).Name);
                throw new DownloadRequestException("Request key cannot be null or empty for request type " + typeof(TRequest).Name);
            }

            // Generate a unique key for this request
            string requestKey = Utils.GenerateSHA256Hash(requestKeyValue);
            // The helper's output is checked before it is used as the dictionary key and as the
            // JobKey, since an empty hash would make unrelated requests collide.
            if (string.IsNullOrEmpty(requestKey))
            {
                _logger.LogError("Failed to generate request key for request: {RequestKey}", requestKeyValue);
                throw new DownloadRequestException("Failed to generate unique request key for download request: " + requestKeyValue);
            }
            _logger.LogInformation("Enqueuing download request with key: {RequestKey}", requestKey);

            // Thread-safe deduplication logic
            lock (_deduplicationLock)
            {
                // Check if a download with the same request key is already active
                if (_activeDownloads.TryGetValue(requestKey, out int existingJobId))
                {
                    _logger.LogInformation("Download request with key {RequestKey} is already active (job {JobId}), returning existing job ID",
                        requestKey, existingJobId);
                    // A duplicate returns the existing ID without creating a job, so this call's
                    // request object and duplicationEnqueuePolicy are not used. For example, two
                    // Enqueue calls whose requests both return key "a" while the first job is
                    // still active both get the first job's ID.
                    return existingJobId;
                }

                // JobKey is the hash, which is the value later passed to GetJob, CancelJob,
                // GetJobStatus, IsJobRunning, IsJobDone and GetJobResult. JobName keeps the raw
                // key, so logs and the DownloadFailed and DownloadCancelled events show it
                // readably.
                var jobConfig = new JobConfig
                {
                    // Use the same request key for deduplication
                    JobKey = requestKey,
                    JobName = "Download_" + requestKeyValue,
                    Priority = 0,
                    // No timeout by default for downloads
                    Timeout = null
                };

                // The delegate is stored here, not run. It executes when the job manager schedules
                // the job, receiving the job's progress reporter and cancellation token. Its
                // return value becomes the job result that WaitAsync and GetDownloadResult hand
                // back. It captures request and TRequest, so the handler lookup later uses the
                // type known at this call.
                var job = _jobManager.CreateJob(async (progress, jobCancellationToken) =>
                {
                    try
                    {
                        var result = await ProcessRequestAsync(request, progress, jobCancellationToken);
                        _logger.LogInformation("Download request completed successfully for key: {RequestKey}",
                                   requestKey);
                        return result;
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Error processing download request with key: {RequestKey}",
                                         requestKey);
                        // Rethrowing hands the failure to the job manager instead of turning it
                        // into a null result.
                        throw;
                    }

                }, jobConfig);

                // Wire up job lifecycle events to raise download events and manage deduplication tracking
                job.Completed += () =>
                {
                    // Removing the entry lets a later Enqueue with the same key create a new job
                    // instead of receiving this finished job's ID.
                    _logger.LogInformation("Download job {JobId} completed successfully", job.JobID);
                    // Clean up deduplication tracking
                    _activeDownloads.TryRemove(requestKey, out _);
                    // Fire download-specific event
                    DownloadCompleted?.Invoke(job.JobID, true, string.Empty);
                };

                job.Error += (ex) =>
                {
                    // Does the same cleanup as Completed, so a failed download can be retried by
                    // enqueuing the same key again.
                    _logger.LogError(ex, "Download job {JobId} failed: {ErrorMessage}",
                        job.JobID, ex.Message);
                    // Clean up deduplication tracking
                    _activeDownloads.TryRemove(requestKey, out _);
                    // Fire download-specific event
                    DownloadFailed?.Invoke(job.JobID, job.JobName ?? string.Empty, ex.ToString());
                };

                // Forwards the value unchanged alongside the job ID; its scale is whatever the
                // handler reports through IProgress<float>.
                job.Progress += (progress) =>
                {
                    // Fire download-specific progress event
                    DownloadProgressChanged?.Invoke(job.JobID, progress);
                };

                // All four handlers are attached before the entry is added and the job is
                // enqueued. This way, no event raised once the job is scheduled is missed, and the
                // Completed or Error cleanup finds an entry to remove even if the job finishes
                // right after EnqueueJob.
                job.Start += () =>
                {
                    _logger.LogInformation("Download job {JobId} started", job.JobID);
                    // Fire download-specific event
                    DownloadStarted?.Invoke(job.JobID);
                };

                // Add to active downloads tracking AND enqueue atomically within the lock
                _ = _activeDownloads.TryAdd(requestKey, job.JobID);

                // Now enqueue the job - this ensures consistent state
                _jobManager.EnqueueJob(job, duplicationEnqueuePolicy);

                // Add debugging information for deduplication
                if (job.IsDeduplicated)
                {
                    // IsDeduplicated is read after EnqueueJob, so it reflects what the job manager
                    // decided under duplicationEnqueuePolicy. Our own check runs first, so the
                    // policy matters only when _activeDownloads holds no entry for the hash.
                    // Either way, the new job's ID is the one stored and returned.
                    _logger.LogInformation("Download request was deduplicated, sharing result with existing job {JobId}", job.JobID);
                }
                else
                {
                    _logger.LogInformation("Download request enqueued with job ID: {JobId}", job.JobID);
                }

                return job.JobID;
            }
        }
        catch (Exception ex) when (ex is not DownloadRequestException)
        {
            // The filter lets the key-validation exceptions above pass through unwrapped. Errors
            // from CreateJob, from wiring the events or from EnqueueJob arrive here and are
            // wrapped, with the original kept as the inner exception.
            _logger.LogError(ex, "Unexpected error while enqueuing download request");
            throw new DownloadRequestException("Failed to enqueue download request", ex);
        }
    }

    /// <summary>
    /// Replaces any factory already stored for TRequest, including one added by the single-argument
    /// overload. TResult is not recorded, and the stored closure calls handlerFactory each time a
    /// job for TRequest runs. A replacement affects only jobs that look the factory up after it is
    /// stored, including jobs already queued but not yet started.
    /// </summary>
    public void RegisterRequestHandlerFactory<TRequest, TResult>(Func<DownloadRequestHandler<TRequest, TResult>> handlerFactory)
        where TRequest : IDownloadRequest
    {
        if (handlerFactory == null)
        {
            _logger.LogError("Handler factory cannot be null for request type {RequestType}",
                typeof(TRequest).Name);
            throw new ArgumentNullException(nameof(handlerFactory));
        }

        var requestType = typeof(TRequest);

        // Thread-safe handler registration
        lock (_handlerRegistryLock)
        {
            // Allow overwriting existing factories for better flexibility
            // This enables hot-swapping handlers or configuration changes at runtime
            _requestHandlerFactories[requestType] = () => handlerFactory();
            _logger.LogInformation("Successfully registered handler factory for request type {RequestType}",
                requestType.Name);
        }
    }

    /// <summary>
    /// Runs the handler through reflection because the dictionary holds only Func&lt;object&gt; and
    /// the handler's TResult is not known here. The result comes back as object, boxed when it is a
    /// value type.
    /// </summary>
    private async Task<object?> ProcessRequestAsync<TRequest>(
        TRequest request,
        IProgress<float>? progress,
        CancellationToken cancellationToken)
        where TRequest : IDownloadRequest
    {
        try
        {
            // Skip cancellation check here since ProcessRequestAsync is called within a job

            // Check if handler factory is registered for this specific request type
            if (!_requestHandlerFactories.TryGetValue(typeof(TRequest), out var handlerFactory))
            {
                // The lookup is by typeof(TRequest). For example, a request enqueued as
                // Enqueue<IDownloadRequest>(x) looks up IDownloadRequest even when x's own class
                // has a registration.
                _logger.LogError("No handler factory registered for request type {RequestType}",
                    typeof(TRequest).Name);
                throw new DownloadConfigurationException("No handler factory registered for request type " + typeof(TRequest).Name);
            }

            // Get handler instance from the generic factory
            var handlerInstance = handlerFactory();
            // The handler's runtime type, not the factory's declared type, is what gets validated
            // and searched for HandleRequestAsync.
            var handlerType = handlerInstance.GetType();

            // Validate that the handler factory returned a valid generic handler for this request type
            var baseType = handlerType.BaseType;
            // Only the direct base class is checked: it must be DownloadRequestHandler<TRequest,
            // X> for some X. A handler that derives through an intermediate class therefore fails
            // here with DownloadConfigurationException, which the catch filter passes through
            // unwrapped.
            if (baseType == null || !baseType.IsGenericType ||
                baseType.GetGenericTypeDefinition() != typeof(DownloadRequestHandler<,>) ||
                baseType.GetGenericArguments()[0] != typeof(TRequest))
            {
                _logger.LogError("Handler factory returned invalid handler type {HandlerType} for request type {RequestType}. " +
                                "Expected: DownloadRequestHandler<{RequestType}, TResult>",
                    handlerType.Name, typeof(TRequest).Name, typeof(TRequest).Name);
                throw new DownloadConfigurationException($"The handler factory did not return a valid handler for {typeof(TRequest).Name}. " +
                    $"Expected: DownloadRequestHandler<{typeof(TRequest).Name}, TResult>");
            }

            _logger.LogDebug("Processing download request of type {RequestType} with handler {HandlerType}",
                typeof(TRequest).Name, handlerType.Name);

            // Looks up a public method named HandleRequestAsync that takes these three argument
            // types. A null result leads to the configuration error below.
            var handleMethod = handlerType.GetMethod("HandleRequestAsync",
                new Type[] { typeof(TRequest), typeof(IProgress<float>), typeof(CancellationToken) });

            if (handleMethod == null)
            {
                throw new DownloadConfigurationException($"Handler {handlerType.Name} does not have HandleRequestAsync method");
            }

            // Invoke wraps an exception thrown before the method returns its task in
            // TargetInvocationException. An exception that faults the returned task is rethrown by
            // await as its own type. In both cases the catch below wraps it in
            // DownloadRequestException.
            var task = (Task)handleMethod.Invoke(handlerInstance, new object?[] { request, progress, cancellationToken })!;
            await task;

            // Result is read by reflection on the task's runtime type, so a Task<T> yields its T
            // value as object. A type with no public Result property yields null.
            return task.GetType().GetProperty("Result")?.GetValue(task)!;
        }
        catch (Exception ex) when (ex is not DownloadConfigurationException)
        {
            // The filter passes DownloadConfigurationException through. Everything else, including
            // an OperationCanceledException raised through the job's token, is wrapped in
            // DownloadRequestException before the job delegate logs and rethrows it.
            _logger.LogError(ex, "Unexpected error while processing request of type {RequestType}",
                typeof(TRequest).Name);
            throw new DownloadRequestException("Failed to process download request of type " + typeof(TRequest).Name, ex);
        }
    }

    /// <summary>
    /// Unlike the two-argument overload, this one refuses to replace. TryAdd fails if a factory
    /// from either overload is already stored for TRequest, and that raises
    /// DownloadConfigurationException. The factory is stored as is, which works because Func is
    /// covariant in its result, so Func&lt;DownloadRequestHandler&lt;TRequest, object&gt;&gt;
    /// converts to Func&lt;object&gt;.
    /// </summary>
    public void RegisterRequestHandlerFactory<TRequest>(Func<DownloadRequestHandler<TRequest, object>> handlerFactory)
        where TRequest : IDownloadRequest
    {
        if (handlerFactory == null)
        {
            _logger.LogError("Handler factory cannot be null for request type {RequestType}",
                typeof(TRequest).Name);
            throw new ArgumentNullException(nameof(handlerFactory));
        }

        var requestType = typeof(TRequest);

        // Thread-safe handler registration
        // Using lock, because we need to ensure that only one thread 
        // can register a handler factory for a given request type at a time.
        lock (_handlerRegistryLock)
        {
            if (!_requestHandlerFactories.TryAdd(requestType, handlerFactory))
            {
                _logger.LogError("Handler factory for request type {RequestType} is already registered",
                    requestType.Name);
                throw new DownloadConfigurationException($"Handler factory for request type {requestType.Name} is already registered.");
            }

            _logger.LogInformation("Successfully registered handler factory for request type {RequestType}",
                requestType.Name);
        }
    }

    /// <summary>
    /// Checks only the exact type TRequest, so a factory registered for a base class or an
    /// interface of it does not count.
    /// </summary>
    public bool IsHandlerFactoryRegistered<TRequest>() where TRequest : DownloadRequest
    {
        var isRegistered = _requestHandlerFactories.ContainsKey(typeof(TRequest));

        _logger.LogDebug("Handler factory registration check for {RequestType}: {IsRegistered}",
            typeof(TRequest).Name, isRegistered);

        return isRegistered;
    }

    /// <summary>
    /// Failures are logged and rethrown unchanged, unlike the query and cancel methods, which wrap
    /// them in DownloadRequestException.
    /// </summary>
    public async Task WaitForAllDownloadsToComplete()
    {
        _logger.LogInformation("Waiting for all downloads to complete");
        try
        {
            await _jobManager.WaitForAllJobsToComplete();
            _logger.LogInformation("All downloads completed successfully");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error while waiting for downloads to complete");
            throw;
        }
    }

    /// <summary>
    /// Only delegates to StopAllJobs. _activeDownloads is not touched here; entries leave it only
    /// through the jobs' Completed or Error handlers.
    /// </summary>
    public void StopAllDownloads()
    {
        _logger.LogInformation("Stopping all downloads");
        try
        {
            _jobManager.StopAllJobs();
            _logger.LogInformation("All downloads stopped successfully");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error while stopping downloads");
            throw;
        }
    }

    public void SetMaxConcurrentJobs(int maxConcurrentJobs)
    {
        // Values of zero and below are rejected before reaching the job manager. For example, 0
        // throws ArgumentOutOfRangeException and the job manager's limit stays as it was.
        if (maxConcurrentJobs <= 0)
        {
            _logger.LogError("Max concurrent jobs must be greater than 0, got: {MaxConcurrentJobs}",
                maxConcurrentJobs);
            throw new ArgumentOutOfRangeException(nameof(maxConcurrentJobs),
                "Max concurrent jobs must be greater than 0");
        }

        _logger.LogInformation("Setting max concurrent jobs to {MaxConcurrentJobs}", maxConcurrentJobs);
        _jobManager.SetMaxConcurrentJobs(maxConcurrentJobs);
    }

    #region Job Management Methods

    /// <summary>
    /// This overload is not async, so the disposed and ID checks throw straight to the caller
    /// before any task exists. The returned task is the job manager's own and carries the job's
    /// result or failure.
    /// </summary>
    public Task<object?> WaitAsync(int downloadJobId)
    {
        if (_disposed)
        {
            _logger.LogError("Cannot wait for download on disposed DownloadManager");
            throw new ObjectDisposedException(nameof(DownloadManager));
        }

        // Job IDs are treated as positive; 0 or a negative ID is rejected without asking the job
        // manager.
        if (downloadJobId <= 0)
        {
            _logger.LogError("Download job ID must be greater than 0, got: {JobId}", downloadJobId);
            throw new ArgumentException("Download job ID must be greater than 0", nameof(downloadJobId));
        }

        _logger.LogDebug("Waiting for download job {JobId} to complete", downloadJobId);

        return _jobManager.WaitAsync(downloadJobId);
    }

    /// <summary>
    /// Same checks as the ID-only overload; the token is passed unchanged to the job manager's
    /// wait.
    /// </summary>
    public Task<object?> WaitAsync(int downloadJobId, CancellationToken cancellationToken)
    {
        if (_disposed)
        {
            _logger.LogError("Cannot wait for download on disposed DownloadManager");
            throw new ObjectDisposedException(nameof(DownloadManager));
        }

        if (downloadJobId <= 0)
        {
            _logger.LogError("Download job ID must be greater than 0, got: {JobId}", downloadJobId);
            throw new ArgumentException("Download job ID must be greater than 0", nameof(downloadJobId));
        }

        _logger.LogDebug("Waiting for download job {JobId} to complete with cancellation support", downloadJobId);

        return _jobManager.WaitAsync(downloadJobId, cancellationToken);
    }

    /// <summary>
    /// A timeout of zero or less is rejected here. For example, TimeSpan.Zero or
    /// TimeSpan.FromSeconds(-1) throws ArgumentException.
    /// </summary>
    public Task<object?> WaitAsync(int downloadJobId, TimeSpan timeout)
    {
        if (_disposed)
        {
            _logger.LogError("Cannot wait for download on disposed DownloadManager");
            throw new ObjectDisposedException(nameof(DownloadManager));
        }

        if (downloadJobId <= 0)
        {
            _logger.LogError("Download job ID must be greater than 0, got: {JobId}", downloadJobId);
            throw new ArgumentException("Download job ID must be greater than 0", nameof(downloadJobId));
        }

        if (timeout <= TimeSpan.Zero)
        {
            _logger.LogError("Timeout must be greater than zero, got: {Timeout}", timeout);
            throw new ArgumentException("Timeout must be greater than zero", nameof(timeout));
        }

        _logger.LogDebug("Waiting for download job {JobId} to complete with timeout {Timeout}",
            downloadJobId, timeout);

        return _jobManager.WaitAsync(downloadJobId, timeout);
    }

    /// <summary>
    /// Because this overload is async, its validation exceptions go into the returned task instead
    /// of being thrown on the call. A bad ID therefore surfaces only when the task is awaited,
    /// unlike the untyped overloads.
    /// </summary>
    public async Task<TResult> WaitAsync<TResult>(int downloadJobId)
    {
        if (_disposed)
        {
            _logger.LogError("Cannot wait for download on disposed DownloadManager");
            throw new ObjectDisposedException(nameof(DownloadManager));
        }

        if (downloadJobId <= 0)
        {
            _logger.LogError("Download job ID must be greater than 0, got: {JobId}", downloadJobId);
            throw new ArgumentException("Download job ID must be greater than 0", nameof(downloadJobId));
        }

        _logger.LogDebug("Waiting for download job {JobId} to complete with type safety", downloadJobId);

        // ConfigureAwait(false) lets ConvertResult run on any thread without returning to the
        // caller's synchronization context.
        var result = await _jobManager.WaitAsync(downloadJobId).ConfigureAwait(false);
        return ConvertResult<TResult>(result, downloadJobId);
    }

    public async Task<TResult> WaitAsync<TResult>(int downloadJobId, CancellationToken cancellationToken)
    {
        if (_disposed)
        {
            _logger.LogError("Cannot wait for download on disposed DownloadManager");
            throw new ObjectDisposedException(nameof(DownloadManager));
        }

        if (downloadJobId <= 0)
        {
            _logger.LogError("Download job ID must be greater than 0, got: {JobId}", downloadJobId);
            throw new ArgumentException("Download job ID must be greater than 0", nameof(downloadJobId));
        }

        _logger.LogDebug("Waiting for download job {JobId} to complete with type safety and cancellation support",
            downloadJobId);

        var result = await _jobManager.WaitAsync(downloadJobId, cancellationToken).ConfigureAwait(false);
        // Conversion happens after the wait, so a job that fails or is cancelled surfaces its
        // exception from the await before any cast is tried.
        return ConvertResult<TResult>(result, downloadJobId);
    }

    public async Task<TResult> WaitAsync<TResult>(int downloadJobId, TimeSpan timeout)
    {
        if (_disposed)
        {
            _logger.LogError("Cannot wait for download on disposed DownloadManager");
            throw new ObjectDisposedException(nameof(DownloadManager));
        }

        if (downloadJobId <= 0)
        {
            _logger.LogError("Download job ID must be greater than 0, got: {JobId}", downloadJobId);
            throw new ArgumentException("Download job ID must be greater than 0", nameof(downloadJobId));
        }

        if (timeout <= TimeSpan.Zero)
        {
            _logger.LogError("Timeout must be greater than zero, got: {Timeout}", timeout);
            throw new ArgumentException("Timeout must be greater than zero", nameof(timeout));
        }

        _logger.LogDebug("Waiting for download job {JobId} to complete with type safety and timeout {Timeout}",
            downloadJobId, timeout);

        var result = await _jobManager.WaitAsync(downloadJobId, timeout).ConfigureAwait(false);
        return ConvertResult<TResult>(result, downloadJobId);
    }

    /// <summary>
    /// Safely converts the result from job execution to the expected type
    /// </summary>
    /// <typeparam name="TResult">The expected result type</typeparam>
    /// <param name="result">The result from job execution</param>
    /// <param name="downloadJobId">The job ID for error reporting</param>
    /// <returns>The converted result</returns>
    private TResult ConvertResult<TResult>(object? result, int downloadJobId)
    {
        // A null result becomes default(TResult). For a value type such as int, a missing result
        // and a real 0 both come back as 0.
        if (result == null)
        {
            return default(TResult)!;
        }

        try
        {
            if (result is TResult typedResult)
            {
                return typedResult;
            }

            // Only unboxing and reference casts apply here, never numeric conversion. For example,
            // a job result of boxed int 5 requested as long fails the is test, the cast then
            // throws InvalidCastException, and that is rethrown with the job ID and both type
            // names.
            return (TResult)result;
        }
        catch (InvalidCastException ex)
        {
            _logger.LogError(ex, "Failed to convert download job {JobId} result from {SourceType} to {TargetType}",
                downloadJobId, result.GetType().Name, typeof(TResult).Name);
            throw new InvalidCastException(
                $"Download job {downloadJobId} result of type '{result.GetType().Name}' cannot be converted to '{typeof(TResult).Name}'. " +
                $"Original result: {result}", ex);
        }
    }

    /// <summary>
    /// Pass-through with no disposed or ID check; it returns whatever the job manager holds for the
    /// ID, or null.
    /// </summary>
    public Job? GetJobById(int jobId)
    {
        return _jobManager.GetJobById(jobId);
    }

    #endregion

    #region Download-Specific Job Management Methods

    /// <summary>
    /// Cancels a download by job ID
    /// </summary>
    /// <param name="downloadJobId">The download job ID to cancel</param>
    /// <returns>true if the download was successfully cancelled, false otherwise</returns>
    public bool CancelDownload(int downloadJobId)
    {
        if (_disposed)
        {
            _logger.LogError("Cannot cancel download on disposed DownloadManager");
            throw new ObjectDisposedException(nameof(DownloadManager));
        }

        try
        {
            _logger.LogInformation("Attempting to cancel download job {JobId}", downloadJobId);

            // First get the job to retrieve its name for the event
            var job = _jobManager.GetJobById(downloadJobId);
            // The job is read first only to capture its name for DownloadCancelled. An unknown ID
            // returns false without calling CancelJobById.
            if (job == null)
            {
                _logger.LogWarning("Download job {JobId} not found for cancellation", downloadJobId);
                return false;
            }

            // Store job name for event before cancellation
            var jobName = job.JobName;

            // Cancel the job
            var result = _jobManager.CancelJobById(downloadJobId);

            // The event fires only when the job manager reports success. It is raised inside the
            // try, so an exception from a DownloadCancelled subscriber is wrapped as a
            // cancellation failure even though the job was already cancelled.
            if (result)
            {
                _logger.LogInformation("Download job {JobId} cancelled successfully", downloadJobId);
                // Fire download cancelled event
                DownloadCancelled?.Invoke(downloadJobId, jobName ?? string.Empty);
            }
            else
            {
                _logger.LogWarning("Failed to cancel download job {JobId}", downloadJobId);
            }

            return result;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error while cancelling download job {JobId}", downloadJobId);
            throw new DownloadRequestException($"Failed to cancel download job {downloadJobId}", ex);
        }
    }

    /// <summary>
    /// Cancels a download by request key
    /// </summary>
    /// <param name="requestKey">The request key for the download to cancel</param>
    /// <returns>true if the download was successfully cancelled, false otherwise</returns>
    public bool CancelDownload(string requestKey)
    {
        if (_disposed)
        {
            _logger.LogError("Cannot cancel download on disposed DownloadManager");
            throw new ObjectDisposedException(nameof(DownloadManager));
        }

        // requestKey is the raw value that a request returns from GetRequestKey, not its hash. It
        // is hashed below exactly as in Enqueue, so passing an already hashed key hashes it twice
        // and finds no job.
        if (string.IsNullOrWhiteSpace(requestKey))
        {
            _logger.LogError("Request key cannot be null or empty for cancellation");
            throw new ArgumentException("Request key cannot be null or empty", nameof(requestKey));
        }

        try
        {
            // Generate the same request key hash used during enqueue
            string requestKeyHash = Utils.GenerateSHA256Hash(requestKey);

            if (string.IsNullOrEmpty(requestKeyHash))
            {
                _logger.LogError("Failed to generate request key hash for cancellation: {RequestKey}", requestKey);
                throw new DownloadRequestException("Failed to generate request key hash for cancellation: " + requestKey);
            }

            _logger.LogInformation("Attempting to cancel download with request key: {RequestKey}", requestKey);

            // First get the job to retrieve its ID and name for the event
            // Use the hashed key that was used during enqueue
            var job = _jobManager.GetJob(requestKeyHash);
            if (job == null)
            {
                _logger.LogWarning("Download with request key {RequestKey} not found for cancellation", requestKey);
                return false;
            }

            // Store job info for event before cancellation
            var jobId = job.JobID;
            // The ID and name are captured before CancelJob, so the event still carries them after
            // the job manager has acted on the job.
            var jobName = job.JobName;

            // Cancel the job
            var result = _jobManager.CancelJob(requestKeyHash);

            if (result)
            {
                _logger.LogInformation("Download with request key {RequestKey} cancelled successfully", requestKey);
                // Fire download cancelled event
                DownloadCancelled?.Invoke(jobId, jobName ?? string.Empty);
            }
            else
            {
                _logger.LogWarning("Failed to cancel download with request key {RequestKey}", requestKey);
            }

            return result;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error while cancelling download with request key {RequestKey}", requestKey);
            throw new DownloadRequestException($"Failed to cancel download with request key {requestKey}", ex);
        }
    }

    /// <summary>
    /// Gets the status of a download by job ID
    /// </summary>
    /// <param name="downloadJobId">The download job ID to check</param>
    /// <returns>The status of the download job</returns>
    public JobStatus GetDownloadStatus(int downloadJobId)
    {
        if (_disposed)
        {
            _logger.LogError("Cannot get download status on disposed DownloadManager");
            throw new ObjectDisposedException(nameof(DownloadManager));
        }

        try
        {
            _logger.LogDebug("Getting status for download job {JobId}", downloadJobId);

            // Any exception from the job manager is wrapped in DownloadRequestException, with the
            // original kept as the inner exception.
            var status = _jobManager.GetJobStatusById(downloadJobId);

            _logger.LogDebug("Download job {JobId} status: {Status}", downloadJobId, status);

            return status;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error while getting status for download job {JobId}", downloadJobId);
            throw new DownloadRequestException($"Failed to get status for download job {downloadJobId}", ex);
        }
    }

    /// <summary>
    /// Gets the status of a download by request key
    /// </summary>
    /// <param name="requestKey">The request key for the download</param>
    /// <returns>The status of the download job</returns>
    public JobStatus GetDownloadStatus(string requestKey)
    {
        if (_disposed)
        {
            _logger.LogError("Cannot get download status on disposed DownloadManager");
            throw new ObjectDisposedException(nameof(DownloadManager));
        }

        if (string.IsNullOrWhiteSpace(requestKey))
        {
            _logger.LogError("Request key cannot be null or empty for status check");
            throw new ArgumentException("Request key cannot be null or empty", nameof(requestKey));
        }

        try
        {
            // Generate the same request key hash used during enqueue
            string requestKeyHash = Utils.GenerateSHA256Hash(requestKey);

            if (string.IsNullOrEmpty(requestKeyHash))
            {
                _logger.LogError("Failed to generate request key hash for status check: {RequestKey}", requestKey);
                throw new DownloadRequestException("Failed to generate request key hash for status check: " + requestKey);
            }

            _logger.LogDebug("Getting status for download with request key: {RequestKey}", requestKey);

            // Queried by the hash, which Enqueue stored as the job's JobKey.
            var status = _jobManager.GetJobStatus(requestKeyHash);

            _logger.LogDebug("Download with request key {RequestKey} status: {Status}", requestKey, status);

            return status;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error while getting status for download with request key {RequestKey}", requestKey);
            throw new DownloadRequestException($"Failed to get status for download with request key {requestKey}", ex);
        }
    }

    /// <summary>
    /// Checks if a download by job ID is currently running
    /// </summary>
    /// <param name="downloadJobId">The download job ID to check</param>
    /// <returns>true if the download is running, false otherwise</returns>
    public bool IsDownloadRunning(int downloadJobId)
    {
        if (_disposed)
        {
            _logger.LogError("Cannot check download status on disposed DownloadManager");
            throw new ObjectDisposedException(nameof(DownloadManager));
        }

        try
        {
            _logger.LogDebug("Checking if download job {JobId} is running", downloadJobId);

            // Like the status query, this passes the ID straight through, with no positive-ID
            // check of its own.
            var isRunning = _jobManager.IsJobRunningById(downloadJobId);

            _logger.LogDebug("Download job {JobId} is running: {IsRunning}", downloadJobId, isRunning);

            return isRunning;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error while checking if download job {JobId} is running", downloadJobId);
            throw new DownloadRequestException($"Failed to check if download job {downloadJobId} is running", ex);
        }
    }

    /// <summary>
    /// Checks if a download by request key is currently running
    /// </summary>
    /// <param name="requestKey">The request key for the download</param>
    /// <returns>true if the download is running, false otherwise</returns>
    public bool IsDownloadRunning(string requestKey)
    {
        if (_disposed)
        {
            _logger.LogError("Cannot check download status on disposed DownloadManager");
            throw new ObjectDisposedException(nameof(DownloadManager));
        }

        if (string.IsNullOrWhiteSpace(requestKey))
        {
            _logger.LogError("Request key cannot be null or empty for running check");
            throw new ArgumentException("Request key cannot be null or empty", nameof(requestKey));
        }

        try
        {
            // Generate the same request key hash used during enqueue
            string requestKeyHash = Utils.GenerateSHA256Hash(requestKey);

            if (string.IsNullOrEmpty(requestKeyHash))
            {
                _logger.LogError("Failed to generate request key hash for running check: {RequestKey}", requestKey);
                throw new DownloadRequestException("Failed to generate request key hash for running check: " + requestKey);
            }

            _logger.LogDebug("Checking if download with request key {RequestKey} is running", requestKey);

            // The hashed key is the JobKey the job manager indexes by; an unknown key gives
            // whatever the job manager returns for a missing job.
            var isRunning = _jobManager.IsJobRunning(requestKeyHash);

            _logger.LogDebug("Download with request key {RequestKey} is running: {IsRunning}", requestKey, isRunning);

            return isRunning;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error while checking if download with request key {RequestKey} is running", requestKey);
            throw new DownloadRequestException($"Failed to check if download with request key {requestKey} is running", ex);
        }
    }

    /// <summary>
    /// Checks if a download by job ID is completed
    /// </summary>
    /// <param name="downloadJobId">The download job ID to check</param>
    /// <returns>true if the download is completed, false otherwise</returns>
    public bool IsDownloadCompleted(int downloadJobId)
    {
        if (_disposed)
        {
            _logger.LogError("Cannot check download status on disposed DownloadManager");
            throw new ObjectDisposedException(nameof(DownloadManager));
        }

        try
        {
            _logger.LogDebug("Checking if download job {JobId} is completed", downloadJobId);

            // Answers from IsJobCompletedById; what counts as completed, and whether failed or
            // cancelled jobs count, is decided by the job manager.
            var isCompleted = _jobManager.IsJobCompletedById(downloadJobId);

            _logger.LogDebug("Download job {JobId} is completed: {IsCompleted}", downloadJobId, isCompleted);

            return isCompleted;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error while checking if download job {JobId} is completed", downloadJobId);
            throw new DownloadRequestException($"Failed to check if download job {downloadJobId} is completed", ex);
        }
    }

    /// <summary>
    /// Checks if a download by request key is completed
    /// </summary>
    /// <param name="requestKey">The request key for the download</param>
    /// <returns>true if the download is completed, false otherwise</returns>
    public bool IsDownloadCompleted(string requestKey)
    {
        if (_disposed)
        {
            _logger.LogError("Cannot check download status on disposed DownloadManager");
            throw new ObjectDisposedException(nameof(DownloadManager));
        }

        if (string.IsNullOrWhiteSpace(requestKey))
        {
            _logger.LogError("Request key cannot be null or empty for completion check");
            throw new ArgumentException("Request key cannot be null or empty", nameof(requestKey));
        }

        try
        {
            // Generate the same request key hash used during enqueue
            string requestKeyHash = Utils.GenerateSHA256Hash(requestKey);

            if (string.IsNullOrEmpty(requestKeyHash))
            {
                _logger.LogError("Failed to generate request key hash for completion check: {RequestKey}", requestKey);
                throw new DownloadRequestException("Failed to generate request key hash for completion check: " + requestKey);
            }

            _logger.LogDebug("Checking if download with request key {RequestKey} is completed", requestKey);

            // The ID overload asks IsJobCompletedById while this one asks IsJobDone, so the two
            // overloads rest on different job-manager queries.
            var isCompleted = _jobManager.IsJobDone(requestKeyHash);

            _logger.LogDebug("Download with request key {RequestKey} is completed: {IsCompleted}", requestKey, isCompleted);

            return isCompleted;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error while checking if download with request key {RequestKey} is completed", requestKey);
            throw new DownloadRequestException($"Failed to check if download with request key {requestKey} is completed", ex);
        }
    }

    /// <summary>
    /// Gets the result of a download by job ID
    /// </summary>
    /// <param name="downloadJobId">The download job ID</param>
    /// <returns>The result of the download job, or null if not completed or not found</returns>
    public object? GetDownloadResult(int downloadJobId)
    {
        if (_disposed)
        {
            _logger.LogError("Cannot get download result on disposed DownloadManager");
            throw new ObjectDisposedException(nameof(DownloadManager));
        }

        try
        {
            _logger.LogDebug("Getting result for download job {JobId}", downloadJobId);

            // A null result is logged as not available and cannot be told apart from a job that
            // finished with a null result.
            var result = _jobManager.GetJobResultById(downloadJobId);

            _logger.LogDebug("Download job {JobId} result: {Result}", downloadJobId,
                result != null ? "Available" : "Not available");

            return result;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error while getting result for download job {JobId}", downloadJobId);
            throw new DownloadRequestException($"Failed to get result for download job {downloadJobId}", ex);
        }
    }

    /// <summary>
    /// Gets the result of a download by request key
    /// </summary>
    /// <param name="requestKey">The request key for the download</param>
    /// <returns>The result of the download job, or null if not completed or not found</returns>
    public object? GetDownloadResult(string requestKey)
    {
        if (_disposed)
        {
            _logger.LogError("Cannot get download result on disposed DownloadManager");
            throw new ObjectDisposedException(nameof(DownloadManager));
        }

        if (string.IsNullOrWhiteSpace(requestKey))
        {
            _logger.LogError("Request key cannot be null or empty for result retrieval");
            throw new ArgumentException("Request key cannot be null or empty", nameof(requestKey));
        }

        try
        {
            // Generate the same request key hash used during enqueue
            string requestKeyHash = Utils.GenerateSHA256Hash(requestKey);

            if (string.IsNullOrEmpty(requestKeyHash))
            {
                _logger.LogError("Failed to generate request key hash for result retrieval: {RequestKey}", requestKey);
                throw new DownloadRequestException("Failed to generate request key hash for result retrieval: " + requestKey);
            }

            _logger.LogDebug("Getting result for download with request key {RequestKey}", requestKey);

            // Looked up by the hashed key, so only a request enqueued with the same raw key string
            // finds this result.
            var result = _jobManager.GetJobResult(requestKeyHash);

            _logger.LogDebug("Download with request key {RequestKey} result: {Result}", requestKey,
                result != null ? "Available" : "Not available");

            return result;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error while getting result for download with request key {RequestKey}", requestKey);
            throw new DownloadRequestException($"Failed to get result for download with request key {requestKey}", ex);
        }
    }

    #endregion
}
