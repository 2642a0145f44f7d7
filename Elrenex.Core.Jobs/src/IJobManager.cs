/*
 * Declares the contract for creating, enqueuing, tracking, awaiting and cancelling asynchronous
 * jobs. Each job delegate receives a float progress reporter and a cancellation token, and returns
 * an object result. Creating a Job and enqueuing it are separate calls. Later queries can find a
 * job either by its string key or by its integer id. Concurrency limits, stopping and waiting
 * apply to the manager as a whole.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Elrenex.Core.Jobs;

public interface IJobManager
{
	JobStatistics Statistics { get; }

	void SetMaxConcurrentJobs(int maxConcurrentJobs);

	void StopAllJobs();

	Task WaitForAllJobsToComplete();

	Job CreateJob(Func<IProgress<float>, CancellationToken, Task<object>> jobTask);

	Job CreateJob(Func<IProgress<float>, CancellationToken, Task<object>> jobTask, JobConfig config);

	/// <summary>
	/// Every parameter after the delegate is optional. A call that passes only the delegate still
	/// binds to the one-argument overload, because C# prefers an overload that needs no default
	/// values filled in.
	/// </summary>
	[Obsolete("Use CreateJob(Func<IProgress<float>, CancellationToken, Task<object?>> jobTask, JobConfig config) instead. This method will be removed in future versions.")]
	Job CreateJob(Func<IProgress<float>, CancellationToken, Task<object>> jobTask, string? jobKey = null, string? jobName = null, int priority = 0, TimeSpan? timeout = null);

	void EnqueueJob(Job job, DuplicationEnqueuePolicy policy = DuplicationEnqueuePolicy.None);

	IEnumerable<Job> GetFailedJobs();

	bool IsJobRunning(string jobKey);

	bool IsJobEnqueued(string jobKey);

	/// <summary>
	/// The WaitAsync overloads find jobs by integer id, while GetJob and the related key-based
	/// methods find them by jobKey.
	/// </summary>
	Task<object> WaitAsync(int jobId);

	Task<object> WaitAsync(int jobId, CancellationToken cancellationToken);

	Task<object> WaitAsync(int jobId, TimeSpan timeout);

	Task<TResult> WaitAsync<TResult>(int jobId);

	Task<TResult> WaitAsync<TResult>(int jobId, CancellationToken cancellationToken);

	Task<TResult> WaitAsync<TResult>(int jobId, TimeSpan timeout);

	Job GetJob(string jobKey);

	bool CancelJob(string jobKey);

	JobStatus GetJobStatus(string jobKey);

	bool IsJobDone(string jobKey);

	object GetJobResult(string jobKey);

	Job GetJobById(int jobId);

	JobStatus GetJobStatusById(int jobId);

	bool IsJobRunningById(int jobId);

	bool IsJobCompletedById(int jobId);

	object GetJobResultById(int jobId);

	bool CancelJobById(int jobId);
}
