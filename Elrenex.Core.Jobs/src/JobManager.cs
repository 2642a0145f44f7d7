/*
 * Schedules asynchronous jobs, with all shared state guarded by _lock. EnqueueJob applies the
 * duplicate policy, registers the job in the id, key, status and completion maps, wires its events
 * and inserts it by priority. StartQueuedJobs moves jobs from the head of the queue into the
 * running set up to the concurrency limit and starts RunJobAsync on the thread pool. When a job
 * ends, RunJobAsync frees its slot and Finish records its status, history, statistics and the
 * completion task that WaitAsync returns; then StartQueuedJobs runs again. History size and age
 * limits call Forget, which drops the job from every lookup, so it then reports Unknown and
 * WaitAsync throws for it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace Elrenex.Core.Jobs;

/// <summary>
/// Runs jobs from a priority queue (higher Priority first, then in enqueue order), at most
/// MaxConcurrentJobs at a time. Finished jobs stay in a completed or failed history, so lookups by
/// key and by id find a job whether it is queued, running or finished.
/// </summary>
public class JobManager : IJobManager, IDisposable
{
    public event Action<Job>? JobStart;
    public event Action<Job>? JobCompleted;
    public event Action<Job, Exception>? JobError;
    public event Action<Job, float>? JobProgress;

    /// <summary>
    /// Progress of all jobs enqueued since the manager was last idle, from 0 to 100.
    /// </summary>
    public event Action<float>? Progress;

    /// <summary>
    /// Static, so ids are unique across all managers in the process; the first id handed out is 1.
    /// </summary>
    private static int _nextJobId;

    private readonly JobManagerConfig _config;
    private readonly ILogger<JobManager> _logger;
    private readonly object _lock = new object();
    /// <summary>
    /// Kept sorted by descending Priority; jobs of equal priority stay in enqueue order.
    /// </summary>
    private readonly List<Job> _queue = new();
    private readonly Dictionary<int, Job> _running = new();
    private readonly Dictionary<int, CancellationTokenSource> _cancellations = new();
    /// <summary>
    /// Running jobs cancelled through CancelJobById, so that RunJobAsync records them as Cancelled
    /// rather than Failed.
    /// </summary>
    private readonly HashSet<int> _cancelRequested = new();
    /// <summary>
    /// Oldest entry first; AddToHistory and CleanupHistory both trim from the front.
    /// </summary>
    private readonly LinkedList<(Job Job, DateTime FinishedAt)> _completedHistory = new();
    private readonly LinkedList<(Job Job, DateTime FinishedAt)> _failedHistory = new();
    private readonly Dictionary<int, Job> _jobsById = new();
    private readonly Dictionary<string, Job> _jobsByKey = new();
    private readonly Dictionary<int, JobStatus> _statuses = new();
    /// <summary>
    /// Created with RunContinuationsAsynchronously, so code awaiting WaitAsync does not resume
    /// inside Finish while _lock is held.
    /// </summary>
    private readonly Dictionary<int, TaskCompletionSource<object?>> _completions = new();
    private readonly Dictionary<int, float> _runningProgress = new();
    private readonly HashSet<int> _progressDisabled = new();
    private readonly Timer? _cleanupTimer;
    private int _maxConcurrentJobs;
    /// <summary>
    /// _batchJobs and _batchFinished count jobs since the manager was last idle; they feed
    /// ReportTotalProgress and are both reset to 0 when the queue and the running set are empty.
    /// </summary>
    private int _batchJobs;
    private int _batchFinished;
    private bool _paused;
    private bool _disposed;

    public JobManager() : this(JobManagerConfig.Default)
    {
    }

    public JobManager(JobManagerConfig config, ILogger<JobManager>? logger = null)
    {
        _config = config ?? throw new ArgumentNullException(nameof(config));
        _config.Validate();
        // A new LoggerFactory with no providers gives a logger that writes nowhere.
        _logger = logger ?? new LoggerFactory().CreateLogger<JobManager>();
        _maxConcurrentJobs = config.MaxConcurrentJobs;
        // The timer first fires after one CleanupInterval and then once per interval, on a
        // thread-pool thread.
        if (config.EnableAutoCleanup)
            _cleanupTimer = new Timer(_ => CleanupHistory(), null, config.CleanupInterval, config.CleanupInterval);
    }

    public JobStatistics Statistics { get; } = new JobStatistics();

    public int MaxConcurrentJobs => _maxConcurrentJobs;

    public int MaxRetryAttempts => _config.MaxRetryAttempts;

    public int RunningJobCount { get { lock (_lock) return _running.Count; } }

    public int CompletedJobCount { get { lock (_lock) return _completedHistory.Count; } }

    public int FailedJobCount { get { lock (_lock) return _failedHistory.Count; } }

    public JobManagerState State
    {
        get
        {
            lock (_lock)
            {
                if (_disposed) return JobManagerState.Stopped;
                if (_paused) return JobManagerState.Paused;
                return _running.Count > 0 || _queue.Count > 0 ? JobManagerState.Processing : JobManagerState.Idle;
            }
        }
    }

    public void SetMaxConcurrentJobs(int maxConcurrentJobs)
    {
        if (maxConcurrentJobs <= 0)
            throw new ArgumentOutOfRangeException(nameof(maxConcurrentJobs), "Max concurrent jobs must be greater than 0");
        // Raising the limit starts waiting jobs at once; lowering it stops no running job and only
        // holds back new starts.
        _maxConcurrentJobs = maxConcurrentJobs;
        _logger.LogInformation("Max concurrent jobs set to {MaxConcurrentJobs}", maxConcurrentJobs);
        StartQueuedJobs();
    }

    /// <summary>
    /// A job created without a JobConfig gets the manager's JobTimeout and MaxRetryAttempts.
    /// </summary>
    public Job CreateJob(Func<IProgress<float>, CancellationToken, Task<object>> jobTask)
    {
        return CreateJob(jobTask, new JobConfig { Timeout = _config.JobTimeout, MaxRetryAttempts = _config.MaxRetryAttempts });
    }

    /// <summary>
    /// A failed attempt is tried again after RetryDelay, up to the smaller of the job's and the
    /// manager's MaxRetryAttempts, unless retry is off or the job was cancelled or timed out.
    /// </summary>
    public Job CreateJob(Func<IProgress<float>, CancellationToken, Task<object>> jobTask, JobConfig config)
    {
        if (jobTask == null) throw new ArgumentNullException(nameof(jobTask));
        if (config == null) throw new ArgumentNullException(nameof(config));
        config.Validate();

        // Example: a job allowing 5 retries under a manager allowing 3 gets 3 retries, so at most
        // 4 attempts; with EnableRetry off it gets one attempt.
        var maxRetries = config.EnableRetry ? Math.Min(config.MaxRetryAttempts, _config.MaxRetryAttempts) : 0;
        var retryDelay = config.RetryDelay;
        Job job = null!;
        job = new Job(Interlocked.Increment(ref _nextJobId), config, async (progress, cancellationToken) =>
        {
            cancellationToken.ThrowIfCancellationRequested();
            // The loop ends only with a result or with an exception the filter lets through, which
            // happens once attempt reaches maxRetries or the token is cancelled.
            for (var attempt = 0; ; attempt++)
            {
                try
                {
                    return await jobTask(progress, cancellationToken);
                }
                catch (Exception ex) when (attempt < maxRetries && !cancellationToken.IsCancellationRequested)
                {
                    job.RetryCount++;
                    _logger.LogWarning(ex, "Job {JobId} failed, retry {RetryCount} of {MaxRetries}", job.JobID, job.RetryCount, maxRetries);
                    // The wait uses the token, so a cancellation between attempts ends the job
                    // with a cancellation exception instead of another try.
                    await Task.Delay(retryDelay, cancellationToken);
                }
            }
        });
        // OnJobProgress checks this set and drops every progress report from the job.
        if (!config.EnableProgressReporting)
            lock (_lock) _progressDisabled.Add(job.JobID);
        return job;
    }

    public Job CreateJob(Func<IProgress<float>, CancellationToken, Task<object>> jobTask, string? jobKey = null, string? jobName = null, int priority = 0, TimeSpan? timeout = null)
    {
        return CreateJob(jobTask, new JobConfig { JobKey = jobKey, JobName = jobName, Priority = priority, Timeout = timeout });
    }

    /// <summary>
    /// A duplicate is a queued or running job with the same key. Ignore drops the new job, Reject
    /// throws, Replace cancels the existing job and NoDuplicate makes the new job share the
    /// existing job's result.
    /// </summary>
    public void EnqueueJob(Job job, DuplicationEnqueuePolicy policy = DuplicationEnqueuePolicy.None)
    {
        if (job == null) throw new ArgumentNullException(nameof(job));

        lock (_lock)
        {
            if (_disposed) throw new ObjectDisposedException(nameof(JobManager));

            // Keyless jobs are never duplicates. Running jobs follow queued ones in the Concat, so
            // a running match wins. With None, a duplicate is enqueued like any other job.
            var existing = job.JobKey == null ? null
                : _queue.Concat(_running.Values).LastOrDefault(j => j.JobKey == job.JobKey);
            if (existing != null)
            {
                switch (policy)
                {
                    case DuplicationEnqueuePolicy.Ignore:
                        _logger.LogInformation("Job {JobId} ignored, job {ExistingJobId} has key {JobKey}", job.JobID, existing.JobID, job.JobKey);
                        return;
                    case DuplicationEnqueuePolicy.Reject:
                        throw new InvalidOperationException($"A job with key '{job.JobKey}' is already queued or running.");
                    case DuplicationEnqueuePolicy.Replace:
                        // CancelJobById takes _lock again; this is allowed because lock is
                        // re-entrant on the same thread.
                        CancelJobById(existing.JobID);
                        break;
                    case DuplicationEnqueuePolicy.NoDuplicate:
                        job.SetDeduplicatedJob(existing);
                        break;
                }
            }

            // The key now maps to the newest job; Forget of an older job with the same key leaves
            // this mapping in place.
            _jobsById[job.JobID] = job;
            if (job.JobKey != null)
                _jobsByKey[job.JobKey] = job;
            _statuses[job.JobID] = JobStatus.Queued;
            _completions[job.JobID] = new TaskCompletionSource<object?>(TaskCreationOptions.RunContinuationsAsynchronously);
            _batchJobs++;
            Statistics.IncrementTotalJobs();

            job.Start += () => JobStart?.Invoke(job);
            job.Completed += () => JobCompleted?.Invoke(job);
            job.Error += ex => JobError?.Invoke(job, ex);
            job.Progress += progress => OnJobProgress(job, progress);

            // Example: priorities 5, 3, 3, 1 and a new job of priority 3 give index 3, so it goes
            // after both 3s and before the 1.
            var index = _queue.FindIndex(queued => queued.Priority < job.Priority);
            _queue.Insert(index < 0 ? _queue.Count : index, job);
            _logger.LogDebug("Job {JobId} ({JobKey}) enqueued with priority {Priority}", job.JobID, job.JobKey, job.Priority);
        }

        // Called after the lock is released; StartQueuedJobs takes it again itself.
        StartQueuedJobs();
    }

    private void StartQueuedJobs()
    {
        lock (_lock)
        {
            // Pausing only stops new starts; jobs already running carry on.
            while (!_paused && !_disposed && _running.Count < _maxConcurrentJobs && _queue.Count > 0)
            {
                var job = _queue[0];
                _queue.RemoveAt(0);
                var cts = new CancellationTokenSource();
                _running[job.JobID] = job;
                _cancellations[job.JobID] = cts;
                _statuses[job.JobID] = JobStatus.Running;
                Statistics.IncrementRunningJobs();
                // Task.Run keeps the job's start off this thread and out of the lock; the task is
                // not observed because RunJobAsync catches everything Execute throws.
                _ = Task.Run(() => RunJobAsync(job, cts.Token));
            }
        }
    }

    private async Task RunJobAsync(Job job, CancellationToken cancellationToken)
    {
        var stopwatch = Stopwatch.StartNew();
        Exception? error = null;
        // Captures a failure delivered through the job's Error event as well as one thrown by
        // Execute.
        Action<Exception> onError = ex => error = ex;
        job.Error += onError;
        try
        {
            await job.Execute(cancellationToken);
        }
        catch (Exception ex)
        {
            error = ex;
        }
        job.Error -= onError;

        lock (_lock)
        {
            _running.Remove(job.JobID);
            _runningProgress.Remove(job.JobID);
            if (_cancellations.Remove(job.JobID, out var cts))
                cts.Dispose();
            Statistics.DecrementRunningJobs();
            Statistics.AddExecutionTime(stopwatch.ElapsedMilliseconds);
            // Success is judged by job.IsCompleted alone; without a captured error, a failure gets
            // a generic InvalidOperationException.
            if (job.IsCompleted)
            {
                Finish(job, JobStatus.Completed, null);
            }
            else
            {
                // Only a cancellation requested through CancelJobById makes the job Cancelled; any
                // other unfinished end is Failed.
                var status = _cancelRequested.Contains(job.JobID) ? JobStatus.Cancelled : JobStatus.Failed;
                Finish(job, status, error ?? new InvalidOperationException($"Job {job.JobID} failed."));
            }
        }

        StartQueuedJobs();
    }

    /// <summary>
    /// Records the end of a job that was running or was taken out of the queue. Called under _lock.
    /// </summary>
    private void Finish(Job job, JobStatus status, Exception? error)
    {
        _cancelRequested.Remove(job.JobID);
        _statuses[job.JobID] = status;
        Statistics.IncrementCompletedJobs();
        // The UTC finish time is what CleanupHistory compares against its cutoff.
        var finished = (job, DateTime.UtcNow);
        if (status == JobStatus.Completed)
        {
            Statistics.IncrementSucceededJobs();
            AddToHistory(_completedHistory, finished, _config.MaxCompletedJobsHistory);
            _completions[job.JobID].TrySetResult(job.Result);
            _logger.LogDebug("Job {JobId} completed", job.JobID);
        }
        else
        {
            Statistics.IncrementFailedJobs();
            AddToHistory(_failedHistory, finished, _config.MaxFailedJobsHistory);
            // A cancelled job with no error gets a TaskCanceledException, so awaiting WaitAsync
            // throws it.
            _completions[job.JobID].TrySetException(error ?? new TaskCanceledException($"Job {job.JobID} was cancelled."));
            _logger.LogWarning("Job {JobId} ended as {Status}: {Message}", job.JobID, status, error?.Message);
        }

        // Counts toward total progress before the check below may reset the batch to zero.
        _batchFinished++;
        ReportTotalProgress();
        if (_queue.Count == 0 && _running.Count == 0)
            _batchJobs = _batchFinished = 0;
    }

    private void AddToHistory(LinkedList<(Job Job, DateTime FinishedAt)> history, (Job, DateTime) entry, int limit)
    {
        history.AddLast(entry);
        // Example: with a limit of 100, adding the 101st entry drops and forgets the oldest one.
        while (history.Count > limit)
        {
            Forget(history.First!.Value.Job);
            history.RemoveFirst();
        }
    }

    private void Forget(Job job)
    {
        _jobsById.Remove(job.JobID);
        _statuses.Remove(job.JobID);
        _completions.Remove(job.JobID);
        _progressDisabled.Remove(job.JobID);
        // The key is removed only if it still maps to this job, not to a newer one with the same
        // key.
        if (job.JobKey != null && _jobsByKey.TryGetValue(job.JobKey, out var byKey) && byKey == job)
            _jobsByKey.Remove(job.JobKey);
    }

    /// <summary>
    /// Run by the auto-cleanup timer: drops history entries that finished more than one
    /// CleanupInterval ago.
    /// </summary>
    private void CleanupHistory()
    {
        lock (_lock)
        {
            // Entries finished at or before the cutoff go; the lists are in finish order, so the
            // loop stops at the first newer entry.
            var cutoff = DateTime.UtcNow - _config.CleanupInterval;
            foreach (var history in new[] { _completedHistory, _failedHistory })
            {
                while (history.First != null && history.First.Value.FinishedAt <= cutoff)
                {
                    Forget(history.First.Value.Job);
                    history.RemoveFirst();
                }
            }
        }
    }

    private void OnJobProgress(Job job, float progress)
    {
        lock (_lock)
        {
            // Reports from a job that is not running are still raised through JobProgress but
            // leave _runningProgress unchanged.
            if (!_config.EnableProgressReporting || _progressDisabled.Contains(job.JobID)) return;
            if (_running.ContainsKey(job.JobID))
                _runningProgress[job.JobID] = progress;
        }
        // Raised without _lock held, so handlers may call back into the manager.
        JobProgress?.Invoke(job, progress);
        lock (_lock) ReportTotalProgress();
    }

    private void ReportTotalProgress()
    {
        if (!_config.EnableProgressReporting || _batchJobs == 0) return;
        // Example: 4 jobs in the batch, 1 finished, running jobs at 0.5 and 0.25 give (1 + 0.75) /
        // 4 * 100 = 43.75.
        var total = (_batchFinished + _runningProgress.Values.Sum()) / _batchJobs * 100f;
        Progress?.Invoke(total);
    }

    public void StopAllJobs()
    {
        lock (_lock)
        {
            // Copied first because CancelJobById removes queued jobs from _queue.
            foreach (var job in _queue.ToList())
                CancelJobById(job.JobID);
            foreach (var job in _running.Values.ToList())
                CancelJobById(job.JobID);
        }
        _logger.LogInformation("All jobs stopped");
    }

    public void PauseJobProcessing()
    {
        // Running jobs are not stopped; only new starts wait.
        lock (_lock) _paused = true;
    }

    public void ResumeJobProcessing()
    {
        lock (_lock) _paused = false;
        StartQueuedJobs();
    }

    public bool IsJobProcessingPaused()
    {
        lock (_lock) return _paused;
    }

    /// <summary>
    /// Returns once no job is queued or running; failures are not rethrown here.
    /// </summary>
    public async Task WaitForAllJobsToComplete()
    {
        while (true)
        {
            Task[] pending;
            lock (_lock)
            {
                // A snapshot of the completion tasks; the loop repeats because jobs may be
                // enqueued while it waits.
                pending = _queue.Concat(_running.Values).Select(job => (Task)_completions[job.JobID].Task).ToArray();
            }
            if (pending.Length == 0) return;
            try
            {
                await Task.WhenAll(pending);
            }
            catch (Exception)
            {
                // Failures are reported through events, history and WaitAsync.
            }
        }
    }

    private Task<object?> GetCompletion(int jobId)
    {
        lock (_lock)
        {
            if (_completions.TryGetValue(jobId, out var completion))
                return completion.Task;
        }
        // Thrown for a job that was never enqueued or was already forgotten; creating a job does
        // not register it.
        throw new InvalidOperationException($"Job {jobId} was not found.");
    }

    public Task<object> WaitAsync(int jobId) => GetCompletion(jobId);

    public Task<object> WaitAsync(int jobId, CancellationToken cancellationToken) => GetCompletion(jobId).WaitAsync(cancellationToken);

    public Task<object> WaitAsync(int jobId, TimeSpan timeout) => GetCompletion(jobId).WaitAsync(timeout);

    public async Task<TResult> WaitAsync<TResult>(int jobId) => (TResult)(await WaitAsync(jobId))!;

    public async Task<TResult> WaitAsync<TResult>(int jobId, CancellationToken cancellationToken) => (TResult)(await WaitAsync(jobId, cancellationToken))!;

    public async Task<TResult> WaitAsync<TResult>(int jobId, TimeSpan timeout) => (TResult)(await WaitAsync(jobId, timeout))!;

    public IEnumerable<Job> GetFailedJobs()
    {
        lock (_lock) return _failedHistory.Select(entry => entry.Job).ToList();
    }

    public void ClearCompletedJobsHistory() => ClearHistory(_completedHistory);

    public void ClearFailedJobsHistory() => ClearHistory(_failedHistory);

    private void ClearHistory(LinkedList<(Job Job, DateTime FinishedAt)> history)
    {
        lock (_lock)
        {
            foreach (var entry in history)
                Forget(entry.Job);
            history.Clear();
        }
    }

    public Dictionary<string, JobStatus> GetAllJobStatuses()
    {
        lock (_lock)
        {
            var statuses = new Dictionary<string, JobStatus>();
            // Ordered by id, so when several jobs share a key the one with the highest id wins the
            // entry.
            foreach (var job in _jobsById.Values.OrderBy(job => job.JobID))
                statuses[job.JobKey ?? job.JobID.ToString()] = GetJobStatusById(job.JobID);
            return statuses;
        }
    }

    public Job? GetJob(string jobKey)
    {
        lock (_lock) return jobKey != null && _jobsByKey.TryGetValue(jobKey, out var job) ? job : null;
    }

    public Job? GetJobById(int jobId)
    {
        lock (_lock) return _jobsById.TryGetValue(jobId, out var job) ? job : null;
    }

    /// <summary>
    /// A queued job shows as Paused while processing is paused.
    /// </summary>
    public JobStatus GetJobStatusById(int jobId)
    {
        lock (_lock)
        {
            if (!_statuses.TryGetValue(jobId, out var status)) return JobStatus.Unknown;
            // Only a queued job shows as Paused; a running job keeps Running.
            return status == JobStatus.Queued && _paused ? JobStatus.Paused : status;
        }
    }

    public JobStatus GetJobStatus(string jobKey) => GetJob(jobKey) is Job job ? GetJobStatusById(job.JobID) : JobStatus.Unknown;

    public bool IsJobRunning(string jobKey) => GetJobStatus(jobKey) == JobStatus.Running;

    public bool IsJobEnqueued(string jobKey)
    {
        // Looks at the queue only, so a running job with this key gives false.
        lock (_lock) return _queue.Any(job => job.JobKey == jobKey);
    }

    public bool IsJobDone(string jobKey) => GetJobStatus(jobKey) == JobStatus.Completed;

    public object? GetJobResult(string jobKey) => GetJob(jobKey)?.Result;

    public bool IsJobRunningById(int jobId) => GetJobStatusById(jobId) == JobStatus.Running;

    public bool IsJobCompletedById(int jobId) => GetJobStatusById(jobId) == JobStatus.Completed;

    public object? GetJobResultById(int jobId) => GetJobById(jobId)?.Result;

    /// <summary>
    /// The key resolves to the newest job registered under it.
    /// </summary>
    public bool CancelJob(string jobKey) => GetJob(jobKey) is Job job && CancelJobById(job.JobID);

    /// <summary>
    /// A queued job leaves the queue as Cancelled at once, its Error handlers run through Execute
    /// with a cancelled token; a running job is signalled and ends as Cancelled when its task
    /// stops. Returns false for a job that is neither.
    /// </summary>
    public bool CancelJobById(int jobId)
    {
        lock (_lock)
        {
            var index = _queue.FindIndex(job => job.JobID == jobId);
            if (index >= 0)
            {
                var job = _queue[index];
                _queue.RemoveAt(index);
                // Execute gets an already-cancelled token so the job's Error handlers run; it is
                // not awaited. The null error then yields a TaskCanceledException in Finish.
                _ = job.Execute(new CancellationToken(true));
                Finish(job, JobStatus.Cancelled, null);
                return true;
            }
            if (_cancellations.TryGetValue(jobId, out var cts))
            {
                _cancelRequested.Add(jobId);
                // The status changes later, when RunJobAsync sees the job's task end.
                cts.Cancel();
                return true;
            }
            return false;
        }
    }

    public void Dispose()
    {
        // The _disposed check is outside the lock, so only a second call after the first has
        // finished returns here.
        if (_disposed) return;
        // Jobs are stopped before the flag is set; after it, EnqueueJob throws and StartQueuedJobs
        // starts nothing.
        StopAllJobs();
        lock (_lock) _disposed = true;
        _cleanupTimer?.Dispose();
        GC.SuppressFinalize(this);
    }
}
