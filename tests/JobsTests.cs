/*
 * Exercises JobManager and UniqueTaskRunner from outside: each test builds its own manager,
 * creates jobs from async delegates with CreateJob, queues them with EnqueueJob and then checks
 * results through WaitAsync, status queries, events and counters. Work and Key are the shared
 * factories. Work gives a delegate that reports half progress, waits and returns a fixed result.
 * Key gives a keyed config with zero retry delay. Short Task.Delay pauses make sure a job is
 * already running before a later call, so they must stay shorter than the work they wait on.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Elrenex.Core.Jobs;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Tests;

public class JobsTests
{
    /// <summary>
    /// The delay honours the token, so a cancel or timeout ends the work early with a cancellation
    /// exception instead of waiting out ms.
    /// </summary>
    private static Func<IProgress<float>, CancellationToken, Task<object>> Work(object result, int ms = 50) =>
        async (progress, token) =>
        {
            progress.Report(0.5f);
            await Task.Delay(ms, token);
            return result;
        };

    /// <summary>
    /// RetryDelay is zero, so failing jobs here retry without a pause; only the retry test sets a
    /// real delay.
    /// </summary>
    private static JobConfig Key(string key, int priority = 0) => new JobConfig { JobKey = key, Priority = priority, RetryDelay = TimeSpan.Zero };

    [Fact]
    public async Task JobRunsAndIsFoundByKeyAndIdAfterwards()
    {
        using var manager = new JobManager();
        var events = new ConcurrentQueue<string>();
        // Handlers are attached before enqueueing so the start event cannot be missed; the queue
        // keeps their order, which must be start then completed.
        manager.JobStart += job => events.Enqueue("start");
        manager.JobCompleted += job => events.Enqueue("completed");
        var job = manager.CreateJob(Work("ok"), Key("a"));
        // The ID is assigned by CreateJob, before any enqueue.
        Assert.True(job.JobID > 0);
        manager.EnqueueJob(job);

        Assert.Equal("ok", await manager.WaitAsync(job.JobID));
        // Lookups by key and by ID must return the same instance after completion, so finished
        // jobs stay reachable from history.
        Assert.Same(job, manager.GetJob("a"));
        Assert.Same(job, manager.GetJobById(job.JobID));
        Assert.Equal(JobStatus.Completed, manager.GetJobStatus("a"));
        Assert.True(manager.IsJobDone("a"));
        Assert.Equal("ok", manager.GetJobResult("a"));
        Assert.Equal(new[] { "start", "completed" }, events);

        var reported = new ConcurrentQueue<int>();
        manager.JobProgress += (j, p) => reported.Enqueue(j.JobID);
        // The Work delegate reports 0.5, yet the Quick job's ID must never reach the progress
        // handler, so Quick suppresses progress events.
        var quick = manager.CreateJob(Work("q"), JobConfig.Quick);
        manager.EnqueueJob(quick);
        await manager.WaitAsync(quick.JobID);
        // Waiting past completion gives any late progress callback time to fire before the
        // negative check.
        await Task.Delay(100);
        Assert.DoesNotContain(quick.JobID, reported);
        // An unknown key yields Unknown instead of throwing.
        Assert.Equal(JobStatus.Unknown, manager.GetJobStatus("missing"));
    }

    [Fact]
    public async Task AddJobManagerRegistersOneConfiguredManager()
    {
        // The callback edits the config before the manager is built, and two resolutions must give
        // the same instance, so one manager is shared.
        using var provider = new ServiceCollection().AddJobManager(config => config.MaxConcurrentJobs = 4).BuildServiceProvider();
        var manager = provider.GetRequiredService<IJobManager>();
        Assert.Same(manager, provider.GetRequiredService<IJobManager>());
        Assert.Equal(4, ((JobManager)manager).MaxConcurrentJobs);
        var job = manager.CreateJob(Work(7), Key("di"));
        manager.EnqueueJob(job);
        // The generic WaitAsync returns the boxed 7 typed as int.
        Assert.Equal(7, await manager.WaitAsync<int>(job.JobID));

        // A null config is refused when AddJobManager is called, before any provider is built.
        Assert.Throws<ArgumentNullException>(() => new ServiceCollection().AddJobManager((JobManagerConfig)null!));
    }

    [Fact]
    public async Task HigherPriorityRunsFirstAndEqualPrioritiesInOrder()
    {
        using var manager = new JobManager();
        var order = new ConcurrentQueue<string>();
        // Pausing first keeps all four jobs queued, so their run order depends only on priority
        // and not on which enqueue started a job.
        manager.PauseJobProcessing();
        foreach (var (key, priority) in new[] { ("low", 0), ("high", 10), ("low2", 0), ("mid", 5) })
            manager.EnqueueJob(manager.CreateJob(async (p, t) => { order.Enqueue(key); return key; }, Key(key, priority)));
        // A job queued while the manager is paused reports Paused.
        Assert.Equal(JobStatus.Paused, manager.GetJobStatus("low"));
        manager.ResumeJobProcessing();
        await manager.WaitForAllJobsToComplete();
        // Priority 10, then 5, then the two priority-0 jobs in enqueue order, so equal priorities
        // are first in, first out.
        Assert.Equal(new[] { "high", "mid", "low", "low2" }, order);
    }

    [Fact]
    public async Task NoMoreThanMaxConcurrentJobsRunAtOnce()
    {
        using var manager = new JobManager(new JobManagerConfig { MaxConcurrentJobs = 2 });
        int running = 0, peak = 0;
        for (var i = 0; i < 6; i++)
        {
            manager.EnqueueJob(manager.CreateJob(async (p, t) =>
            {
                var now = Interlocked.Increment(ref running);
                // The lock makes the read, compare and write of peak one step; Interlocked covers
                // only running.
                lock (manager) peak = Math.Max(peak, now);
                await Task.Delay(50, t);
                Interlocked.Decrement(ref running);
                return null!;
            }, Key("c" + i)));
        }
        await manager.WaitForAllJobsToComplete();
        // Six 50 ms jobs under a limit of 2 must peak at exactly two: fewer would mean serial
        // runs, more would break the limit.
        Assert.Equal(2, peak);
        // The setter reports ArgumentOutOfRangeException, while the constructor reports
        // ArgumentException for the same value.
        Assert.Throws<ArgumentOutOfRangeException>(() => manager.SetMaxConcurrentJobs(0));
    }

    [Fact]
    public async Task DuplicationPoliciesTreatAQueuedOrRunningKey()
    {
        using var manager = new JobManager(new JobManagerConfig { MaxConcurrentJobs = 4 });
        var first = manager.CreateJob(Work("first", 500), Key("dup"));
        manager.EnqueueJob(first);
        // Gives the 500 ms job time to start, so every later "dup" enqueue meets a running job.
        await Task.Delay(50);

        var ignored = manager.CreateJob(Work("ignored"), Key("dup"));
        manager.EnqueueJob(ignored, DuplicationEnqueuePolicy.Ignore);
        // Ignore drops the new job entirely: its ID is never registered.
        Assert.Null(manager.GetJobById(ignored.JobID));

        Assert.Throws<InvalidOperationException>(() => manager.EnqueueJob(manager.CreateJob(Work("x"), Key("dup")), DuplicationEnqueuePolicy.Reject));

        var shared = manager.CreateJob(Work("own result"), Key("dup"));
        manager.EnqueueJob(shared, DuplicationEnqueuePolicy.NoDuplicate);
        // NoDuplicate ties the new job to the running one, so its wait yields "first" and its own
        // delegate's result is not returned.
        Assert.True(shared.IsDeduplicated);
        Assert.Equal("first", await manager.WaitAsync(shared.JobID));

        // With retry off, the failure surfaces after one 100 ms attempt; this job and "slow" must
        // be running before their mirrors are enqueued.
        manager.EnqueueJob(manager.CreateJob(async (p, t) => { await Task.Delay(100, t); throw new InvalidOperationException(); }, new JobConfig { JobKey = "fails", EnableRetry = false }));
        manager.EnqueueJob(manager.CreateJob(Work("slow", 2000), Key("slow")));
        await Task.Delay(50);
        var mirrorsFailure = manager.CreateJob(Work("own result"), Key("fails"));
        var cancelledMirror = manager.CreateJob(Work("own result"), Key("slow"));
        manager.EnqueueJob(mirrorsFailure, DuplicationEnqueuePolicy.NoDuplicate);
        manager.EnqueueJob(cancelledMirror, DuplicationEnqueuePolicy.NoDuplicate);
        // The mirror rethrows the original job's exception type.
        await Assert.ThrowsAsync<InvalidOperationException>(() => manager.WaitAsync(mirrorsFailure.JobID));
        // Cancelling the mirror by its own ID ends only its wait; the original slow job is then
        // cancelled by key so its 2 seconds do not delay the rest.
        manager.CancelJobById(cancelledMirror.JobID);
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => manager.WaitAsync(cancelledMirror.JobID));
        manager.CancelJob("slow");

        var a = manager.CreateJob(Work("a", 500), Key("rep"));
        manager.EnqueueJob(a);
        await Task.Delay(50);
        var b = manager.CreateJob(Work("b"), Key("rep"));
        // Replace cancels the running job a and runs b in its place.
        manager.EnqueueJob(b, DuplicationEnqueuePolicy.Replace);
        Assert.Equal("b", await manager.WaitAsync(b.JobID));
        Assert.Equal(JobStatus.Cancelled, manager.GetJobStatusById(a.JobID));

        var none = manager.CreateJob(Work("none"), Key("rep"));
        var none2 = manager.CreateJob(Work("none2"), Key("rep"));
        manager.EnqueueJob(none);
        // None skips the key check, so both jobs run to completion and none2 keeps its own result.
        manager.EnqueueJob(none2, DuplicationEnqueuePolicy.None);
        await manager.WaitForAllJobsToComplete();
        Assert.Equal("none2", none2.Result);
        // Statuses are keyed by job key, so "rep" maps to one entry although four jobs used it.
        Assert.Equal(JobStatus.Completed, manager.GetAllJobStatuses()["rep"]);
    }

    [Fact]
    public async Task RetriesUpToTheSmallerLimitAfterTheDelay()
    {
        // A manager limit of 2 retries means 1 attempt plus 2 retries, 3 in all.
        using var manager = new JobManager(new JobManagerConfig { MaxRetryAttempts = 2 });
        var attempts = 0;
        var config = Key("retry").WithRetryDelay(TimeSpan.FromMilliseconds(100));
        var job = manager.CreateJob(async (p, t) => { attempts++; throw new InvalidOperationException("boom " + attempts); }, config);
        var watch = Stopwatch.StartNew();
        manager.EnqueueJob(job);
        var error = await Assert.ThrowsAsync<InvalidOperationException>(() => manager.WaitAsync(job.JobID));
        Assert.Equal(3, attempts);
        Assert.Equal(2, job.RetryCount);
        // WaitAsync rethrows the last attempt's exception, not the first.
        Assert.Equal("boom 3", error.Message);
        // Two 100 ms retry delays must elapse; 190 leaves slack for timer resolution.
        Assert.True(watch.ElapsedMilliseconds >= 190);
        // The job counts once in the failed list despite three attempts.
        Assert.Single(manager.GetFailedJobs());

        attempts = 0;
        var noRetry = manager.CreateJob(async (p, t) => { attempts++; throw new InvalidOperationException(); }, Key("once").WithRetry(false));
        manager.EnqueueJob(noRetry);
        await manager.WaitForAllJobsToComplete();
        // WithRetry(false) allows one attempt even though the manager allows two retries.
        Assert.Equal(1, attempts);

        using var reliable = new JobManager(JobManagerConfig.ReliabilityOptimized);
        attempts = 0;
        // No config is passed, so the job takes the ReliabilityOptimized defaults; six attempts
        // mean five retries.
        var configLess = reliable.CreateJob(async (p, t) => { attempts++; throw new InvalidOperationException(); });
        reliable.EnqueueJob(configLess);
        await reliable.WaitForAllJobsToComplete();
        Assert.Equal(6, attempts);
    }

    [Fact]
    public async Task TimeoutFailsAJobAndCancelStopsItByKeyOrId()
    {
        // Three slots let all three 2-second jobs start together so each can be stopped its own
        // way.
        using var manager = new JobManager(new JobManagerConfig { MaxConcurrentJobs = 3 });
        var timed = manager.CreateJob(Work("late", 2000), Key("timeout").WithTimeout(TimeSpan.FromMilliseconds(100)));
        var byKey = manager.CreateJob(Work("late", 2000), Key("by-key"));
        var byId = manager.CreateJob(Work("late", 2000), Key("by-id"));
        foreach (var job in new[] { timed, byKey, byId })
            manager.EnqueueJob(job);
        // Lets the jobs start so the cancels reach running jobs, not queued ones.
        await Task.Delay(50);
        Assert.True(manager.IsJobRunning("by-key"));
        Assert.True(manager.CancelJob("by-key"));
        Assert.True(manager.CancelJobById(byId.JobID));
        await manager.WaitForAllJobsToComplete();

        // A timeout ends as Failed, while a cancel ends as Cancelled.
        Assert.Equal(JobStatus.Failed, manager.GetJobStatus("timeout"));
        Assert.Equal(JobStatus.Cancelled, manager.GetJobStatus("by-key"));
        Assert.Equal(JobStatus.Cancelled, manager.GetJobStatusById(byId.JobID));
        Assert.False(byKey.IsCompleted);
        // The wait on a cancelled job throws exactly TaskCanceledException.
        await Assert.ThrowsAsync<TaskCanceledException>(() => manager.WaitAsync(byId.JobID));
        // Cancelling an already cancelled job returns false.
        Assert.False(manager.CancelJob("by-key"));

        var queued = manager.CreateJob(Work("q"), Key("queued"));
        // Pausing before the enqueue keeps the job queued, so the cancel reaches a job that never
        // started.
        manager.PauseJobProcessing();
        manager.EnqueueJob(queued);
        Assert.True(manager.IsJobEnqueued("queued"));
        Assert.True(manager.CancelJob("queued"));
        Assert.Equal(JobStatus.Cancelled, manager.GetJobStatus("queued"));
    }

    [Fact]
    public async Task PauseHoldsQueuedJobsUntilResume()
    {
        using var manager = new JobManager();
        manager.PauseJobProcessing();
        var job = manager.CreateJob(Work("r"), Key("p"));
        manager.EnqueueJob(job);
        // 100 ms is ample for the job to start had pause not held it.
        await Task.Delay(100);
        Assert.Equal(0, manager.RunningJobCount);
        Assert.Equal(JobManagerState.Paused, manager.State);
        manager.ResumeJobProcessing();
        Assert.Equal("r", await manager.WaitAsync(job.JobID, TimeSpan.FromSeconds(5)));
        // With the job done and nothing queued, the state returns from Paused to Idle.
        Assert.Equal(JobManagerState.Idle, manager.State);
    }

    [Fact]
    public async Task HistoriesKeepOnlyTheNewestJobsAndAutoCleanupDropsOldOnes()
    {
        // History caps of two completed and one failed job; with three successes and two failures,
        // the oldest entries are dropped.
        using var manager = new JobManager(new JobManagerConfig { MaxCompletedJobsHistory = 2, MaxFailedJobsHistory = 1 });
        var jobs = Enumerable.Range(0, 3).Select(i => manager.CreateJob(Work(i, 1), Key("ok" + i))).ToList();
        jobs.ForEach(j => manager.EnqueueJob(j));
        manager.EnqueueJob(manager.CreateJob(async (p, t) => throw new Exception(), Key("bad1").WithRetry(false)));
        manager.EnqueueJob(manager.CreateJob(async (p, t) => throw new Exception(), Key("bad2").WithRetry(false)));
        await manager.WaitForAllJobsToComplete();
        Assert.Equal(2, manager.CompletedJobCount);
        Assert.Equal(1, manager.FailedJobCount);
        // ok0, the oldest completed job, is evicted when a third completes, and key lookup no
        // longer finds it.
        Assert.Null(manager.GetJob("ok0"));
        Assert.NotNull(manager.GetJob("ok2"));
        manager.ClearCompletedJobsHistory();
        Assert.Equal(0, manager.CompletedJobCount);
        // Clearing history also removes jobs from key lookup.
        Assert.Null(manager.GetJob("ok2"));

        // A 100 ms cleanup interval lets auto cleanup run several times in the 400 ms wait, so the
        // finished job must be gone.
        using var cleaning = new JobManager(new JobManagerConfig { CleanupInterval = TimeSpan.FromMilliseconds(100) });
        var old = cleaning.CreateJob(Work("x", 1), Key("old"));
        cleaning.EnqueueJob(old);
        await cleaning.WaitForAllJobsToComplete();
        await Task.Delay(400);
        Assert.Null(cleaning.GetJob("old"));
    }

    [Fact]
    public async Task StatisticsCountEveryFinishedJobOnce()
    {
        using var manager = new JobManager(new JobManagerConfig { MaxRetryAttempts = 1 });
        for (var i = 0; i < 3; i++)
            manager.EnqueueJob(manager.CreateJob(Work(i, 1), Key("s" + i)));
        manager.EnqueueJob(manager.CreateJob(async (p, t) => throw new Exception(), Key("f")));
        await manager.WaitForAllJobsToComplete();
        var stats = manager.Statistics.GetSnapshot();
        // f makes two attempts under MaxRetryAttempts 1, yet TotalJobs is 4, so retries do not
        // count as extra jobs.
        Assert.Equal(4, stats.TotalJobs);
        Assert.Equal(4, stats.CompletedJobs);
        Assert.Equal(3, stats.SucceededJobs);
        Assert.Equal(1, stats.FailedJobs);
        Assert.Equal(0, stats.PendingJobs);
        // Rates are percentages: 3 of 4 succeeded gives 75, 1 of 4 failed gives 25.
        Assert.Equal(75, stats.SuccessRate);
        Assert.Equal(25, stats.FailureRate);
    }

    [Fact]
    public void ValidateRefusesOutOfRangeSettings()
    {
        Assert.Throws<ArgumentException>(() => new JobManager(new JobManagerConfig { MaxConcurrentJobs = 0 }));
        Assert.Throws<ArgumentException>(() => new JobManagerConfig { JobTimeout = TimeSpan.Zero }.Validate());
        // An interval over a day is refused even with auto cleanup off, so the range is checked
        // whether or not cleanup runs.
        Assert.Throws<ArgumentException>(() => new JobManagerConfig { CleanupInterval = TimeSpan.FromHours(25), EnableAutoCleanup = false }.Validate());
        using var manager = new JobManager();
        // CreateJob validates the job config: priority 1001 and a zero timeout are both refused.
        Assert.Throws<ArgumentException>(() => manager.CreateJob(Work(1), new JobConfig { Priority = 1001 }));
        Assert.Throws<ArgumentException>(() => manager.CreateJob(Work(1), new JobConfig { Timeout = TimeSpan.Zero }));
        // The boundary values pass: priority 1000, zero retries and a one-hour retry delay
        // validate without throwing.
        new JobConfig { Priority = 1000, MaxRetryAttempts = 0, RetryDelay = TimeSpan.FromHours(1) }.Validate();
    }

    [Fact]
    public async Task UniqueTaskRunnerRunsOneTaskPerKeyAtATime()
    {
        var runs = 0;
        using var runner = new UniqueTaskRunner<string>(async key => { Interlocked.Increment(ref runs); await Task.Delay(100); });
        // Three concurrent calls for one key share a single run, so the delegate starts once.
        await Task.WhenAll(runner.RunAsync("k"), runner.RunAsync("k"), runner.RunAsync("k"));
        Assert.Equal(1, runs);
        var other = runner.RunAsync("other");
        Assert.True(runner.IsTaskRunning("other"));
        // While a run is in progress, TryRunAsync refuses the same key and returns false.
        Assert.False(runner.TryRunAsync("other", out _));
        await other;
        // The entry is removed when the run ends.
        Assert.False(runner.IsTaskRunning("other"));
        Assert.Equal(2, runs);
    }

    [Fact]
    public async Task UniqueTaskRunnerRemovesOnlyItsOwnFinishedEntry()
    {
        // Holds each started run's TaskCompletionSource so the test decides when each run
        // finishes.
        var runs = new List<TaskCompletionSource>();
        var throwsOnce = 0;
        using var runner = new UniqueTaskRunner<string>(key =>
        {
            // The first "bad" call throws synchronously, before any task exists; no entry may be
            // left behind.
            if (key == "bad" && throwsOnce++ == 0) throw new InvalidOperationException();
            var run = new TaskCompletionSource();
            runs.Add(run);
            return run.Task;
        });
        await Assert.ThrowsAsync<InvalidOperationException>(() => runner.RunAsync("bad"));
        Assert.False(runner.IsTaskRunning("bad"));

        Assert.True(runner.TryRunAsync("try", out var tried));
        runs[^1].SetResult();
        await tried;
        Assert.False(runner.IsTaskRunning("try"));

        // Runs on a pool thread so the test framework's context captures no continuations.
        await Task.Run(() =>
        {
            _ = runner.RunAsync("k");
            var late = new HeldContext();
            // The second call joins the running "k" while HeldContext is current, so whatever it
            // posts to the context is held instead of run.
            SynchronizationContext.SetSynchronizationContext(late);
            _ = runner.RunAsync("k");
            SynchronizationContext.SetSynchronizationContext(null);
            runs[^1].SetResult();
            // Spins until the finished run's entry is removed.
            SpinWait.SpinUntil(() => !runner.IsTaskRunning("k"));
            _ = runner.RunAsync("k");
            // Releasing the held callbacks after a new run has started must not remove the new
            // run's entry, since it belongs to a different run.
            late.Held.ForEach(post => post.Callback(post.State));
            Assert.True(runner.IsTaskRunning("k"));
        });
    }

    /// <summary>
    /// Stores every Post instead of running it, so the test can release callbacks at a chosen
    /// moment.
    /// </summary>
    private sealed class HeldContext : SynchronizationContext
    {
        public readonly List<(SendOrPostCallback Callback, object State)> Held = new();

        public override void Post(SendOrPostCallback callback, object state) => Held.Add((callback, state));
    }
}
