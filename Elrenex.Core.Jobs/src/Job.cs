using System;
using System.Threading;
using System.Threading.Tasks;
using ConcurrentPriorityQueue.Core;

namespace Elrenex.Core.Jobs;

    /// <summary>
    /// Represents an individual job with progress tracking and result retrieval.
    /// </summary>
    public class Job : IHavePriority<int>, IDisposable
    {
        /// <summary>
        /// Event that triggers when the job completes successfully.
        /// </summary>
        public event Action? Completed;

        /// <summary>
        /// Event that triggers when the job encounters an error.
        /// </summary>
        public event Action<Exception>? Error;

        /// <summary>
        /// Event that triggers when job progress is updated.
        /// </summary>
        public event Action<float>? Progress;

        /// <summary>
        /// Event that triggers when the job starts execution.
        /// </summary>
        public event Action? Start;

        private readonly Func<IProgress<float>, CancellationToken, Task<object?>> _jobTask;
        private object? _result;
        private Job? _deduplicatedJob;
        private CancellationTokenSource? _cts;
        private float _progress;
        private bool _disposed;
        private IProgress<float>? _progressReporter;

        /// <summary>
        /// Gets the unique identifier of the job.
        /// </summary>
        public int JobID { get; private set; }

        /// <summary>
        /// Gets the job key used for deduplication purposes.
        /// </summary>
        public string JobKey { get; private set; }

        /// <summary>
        /// Gets the user-defined name of the job.
        /// </summary>
        public string JobName { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the job has been completed.
        /// </summary>
        public bool IsCompleted { get; private set; } = false;

        /// <summary>
        /// Gets a value indicating whether the job is deduplicated.
        /// </summary>
        public bool IsDeduplicated => _deduplicatedJob != null;

        /// <summary>
        /// Gets the retry count for the job.
        /// </summary>
        public int RetryCount { get; set; } = 0;

        /// <summary>
        /// Gets the priority of the job (default = 0).
        /// </summary>
        public int Priority { get; private set; }

        /// <summary>
        /// Gets the optional per-job timeout.
        /// </summary>
        public TimeSpan? Timeout { get; private set; }

        /// <summary>
        /// Gets the start time of the job (null if not started yet).
        /// </summary>
        public DateTime? StartTime { get; private set; }

        /// <summary>
        /// Gets the end time of the job (null if not completed yet).
        /// </summary>
        public DateTime? EndTime { get; private set; }

        /// <summary>
        /// Gets the result of the job if completed successfully.
        /// </summary>
        public object? Result => _result;

        /// <summary>
        /// Gets the task associated with the job.
        /// </summary>
        public Task<object?>? Task { get; private set; }

        /// <summary>
        /// Reports progress only if it has changed.
        /// </summary>
        private void ReportProgressIfChanged(float progress)
        {
            // float.Epsilon is the smallest positive float, so any non-zero difference counts as a
            // change and only an exactly repeated value is skipped.
            const float epsilon = float.Epsilon;
            if (_progressReporter != null && Math.Abs(_progress - progress) > epsilon)
            {
                _progressReporter.Report(progress);
            }
        }

        /// <summary>
        /// Initializes a new job instance with the default JobConfig configuration.
        /// </summary>
        /// <param name="jobID">The unique identifier assigned to the job.</param>
        /// <param name="jobTask">The asynchronous task to be executed.</param>
        internal Job(int jobID, Func<IProgress<float>, CancellationToken, Task<object?>> jobTask)
            : this(jobID, JobConfig.Default, jobTask)
        {
        }

        /// <summary>
        /// Initializes a new job instance with the specified configuration.
        /// </summary>
        /// <param name="jobID">The unique identifier assigned to the job.</param>
        /// <param name="config">The job configuration.</param>
        /// <param name="jobTask">The asynchronous task to be executed.</param>
        internal Job(int jobID, JobConfig config, Func<IProgress<float>, CancellationToken, Task<object?>> jobTask)
        {
            if (config == null)
                throw new ArgumentNullException(nameof(config));
            if (jobTask == null)
                throw new ArgumentNullException(nameof(jobTask));

            JobID = jobID;
            JobKey = config.JobKey;
            JobName = config.JobName;
            Priority = config.Priority;
            Timeout = config.Timeout;
            _jobTask = jobTask;
        }

        /// <summary>
        /// Initializes a new job instance (deprecated - use Job(int jobID, JobConfig config, ...) instead).
        /// </summary>
        /// <param name="jobID">The unique identifier assigned to the job.</param>
        /// <param name="jobKey">The key used for deduplication.</param>
        /// <param name="jobName">The user-defined name of the job.</param>
        /// <param name="jobTask">The asynchronous task to be executed.</param>
        /// <param name="priority">Priority of the job. Default = 0.</param>
        /// <param name="timeout">Optional per-job timeout.</param>
        [Obsolete("Use Job(int jobID, JobConfig config, Func<IProgress<float>, CancellationToken, Task<object?>> jobTask) constructor instead. This constructor will be removed in future versions.")]
        internal Job(int jobID, string jobKey, string jobName, Func<IProgress<float>, CancellationToken, Task<object?>> jobTask, int priority = 0, TimeSpan? timeout = null)
        {
            JobID = jobID;
            JobKey = jobKey;
            JobName = jobName;
            _jobTask = jobTask;
            Priority = priority;
            Timeout = timeout;
        }

        /// <summary>
        /// Starts the job execution using the provided cancellation token.
        /// </summary>
        /// <param name="cancellationToken">The token to monitor for cancellation requests.</param>
        internal async Task Execute(CancellationToken cancellationToken)
        {
            // A disposed job cannot run again; its handlers have been cleared.
            if (_disposed) throw new ObjectDisposedException(nameof(Job));

            try
            {
                // Setup per-job CTS (linked + optional timeout)
                _cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
                // The timeout clock starts before the Start handlers run, so time spent in them
                // counts against the limit.
                if (Timeout.HasValue)
                    _cts.CancelAfter(Timeout.Value);

                StartTime = DateTime.UtcNow;
                Start?.Invoke();

                // Progress reporter that updates and raises event
                _progressReporter = new Progress<float>(progress =>
                {
                    const float epsilon = float.Epsilon;
                    if (Math.Abs(_progress - progress) > epsilon)
                    {
                        _progress = progress;
                        Progress?.Invoke(progress);
                    }
                });

                // If deduplicated, await the referenced job and mirror its result
                if (_deduplicatedJob != null && _deduplicatedJob.Task != null)
                {
                    // If the token is already cancelled when Task.Run is called, the delegate
                    // never runs and awaiting Task throws.
                    Task = System.Threading.Tasks.Task.Run(async () =>
                    {
                        try
                        {
                            // Without a per-job Timeout the mirror waits until the original ends.
                            // The delay is tied to the caller's token, so cancelling that token
                            // also completes it, and the mirror then ends as cancelled.
                            var timeoutTask = System.Threading.Tasks.Task.Delay(
                                Timeout ?? System.Threading.Timeout.InfiniteTimeSpan,
                                cancellationToken);

                            // Bridge original job progress
                            var lastReportedProgress = _deduplicatedJob._progress;
                            // Starts the mirror at the original job's last known progress, so it
                            // does not begin from zero when the original is already partway
                            // through.
                            _progressReporter.Report(lastReportedProgress);

                            // WhenAny does not rethrow a fault or cancellation from the original
                            // job or the delay; each is awaited below for that.
                            var winner = await System.Threading.Tasks.Task.WhenAny(_deduplicatedJob.Task, timeoutTask);

                            if (winner == timeoutTask)
                            {
                                await timeoutTask;
                                // Timeout reached - ensure 100% progress
                                ReportProgressIfChanged(1.0f);
                                // Result is read at the moment the wait ends. If the original has
                                // not finished yet, it is still null, and the fallback string
                                // becomes this job's result.
                                return _deduplicatedJob.Result ?? "Deduplicated job completed with no result";
                            }

                            // Original job finished - ensure 100% progress. Its task gives its
                            // result, or rethrows its failure, before its Result is set.
                            ReportProgressIfChanged(1.0f);
                            return await _deduplicatedJob.Task ?? "Deduplicated job completed with no result";
                        }
                        catch (Exception)
                        {
                            // Propagate the exception so the caller can see the failure
                            throw;
                        }
                    }, _cts?.Token ?? cancellationToken);
                }
                else
                {
                    // The delegate gets the linked token, so the per-job timeout, Cancel() and the
                    // caller's token all reach it.
                    Task = _jobTask(_progressReporter, _cts.Token);
                }

                // Await the job task
                _result = await Task;

                // Final progress report
                ReportProgressIfChanged(1.0f);

                EndTime = DateTime.UtcNow;
                // IsCompleted becomes true only on success. The error path sets EndTime but leaves
                // IsCompleted false.
                IsCompleted = true;
                Completed?.Invoke();
            }
            catch (Exception ex)
            {
                // If CTS was cancelled due to timeout, normalize exception to TaskCanceledException
                if (_cts?.IsCancellationRequested == true)
                {
                    // Any exception raised once cancellation was requested is replaced, including
                    // one unrelated to the cancellation. Handlers then see only
                    // TaskCanceledException.
                    ex = new TaskCanceledException("Job was canceled due to timeout or manual stop.");
                }

                // Final progress report even on error
                ReportProgressIfChanged(1.0f);

                EndTime = DateTime.UtcNow;
                Error?.Invoke(ex);
            }
            finally
            {
                // The CTS lives only for the duration of Execute. Once it is nulled, a Cancel()
                // before or after execution does nothing, and Dispose does not dispose it a second
                // time.
                _cts?.Dispose();
                _cts = null;
            }
        }

        /// <summary>
        /// Sets a deduplicated job that this job should mirror results from.
        /// </summary>
        /// <param name="job">The existing job with the same key.</param>
        public void SetDeduplicatedJob(Job job)
        {
            if (_disposed) throw new ObjectDisposedException(nameof(Job));
            // This takes effect only if the given job's Task is already set when Execute runs.
            // Otherwise this job runs its own delegate.
            _deduplicatedJob = job;
        }

        /// <summary>
        /// Cancels the job manually.
        /// </summary>
        internal void Cancel()
        {
            if (_disposed) return;
            _cts?.Cancel();
        }

        /// <summary>
        /// Finalizer.
        /// </summary>
        ~Job()
        {
            Dispose(false);
        }

        /// <summary>
        /// Disposes the job and cleans up resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the job and cleans up resources.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed && disposing)
            {
                try
                {
                    // Cancel runs before _disposed is set, because Cancel returns early once the
                    // job is disposed.
                    Cancel();
                    _cts?.Dispose();
                    _cts = null;

                    // Clear event handlers to prevent memory leaks
                    Completed = null;
                    Error = null;
                    Progress = null;
                    Start = null;
                }
                finally
                {
                    // The flag is set in finally, so the job counts as disposed even if a
                    // cancellation callback throws.
                    _disposed = true;
                }
            }
        }
    }
