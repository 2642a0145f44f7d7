/*
 * Drives the job manager and the keyed task runner through a series of scenarios and writes each
 * outcome to the console instead of asserting it. Each scenario builds jobs from async delegates
 * that take a float progress sink and a cancellation token. It enqueues them, awaits
 * WaitForAllJobsToComplete, and then reads results, counters, statuses or event logs. Most
 * scenarios own one manager through a using declaration, so it is disposed when the method
 * returns, after its last await. RunAllTests awaits the scenarios one after another in a fixed
 * order, so each starts only after the previous one has fully finished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Elrenex.Core.Jobs;

namespace Elrenex.Core.Jobs.Test
{
    /// <summary>
    /// Test class demonstrating JobManager functionality
    /// </summary>
    public class TestJobManager
    {
        /// <summary>
        /// Test basic JobManager functionality with simple jobs
        /// </summary>
        public static async Task TestBasicJobManager()
        {
            Console.WriteLine("Starting basic JobManager tests...");

            // The using declaration disposes the manager only when the method returns, which is
            // after the awaited wait, so the statistics below are read before disposal.
            using var jobManager = new JobManager();

            // Test 1: Simple job execution
            Console.WriteLine("Test 1: Creating and executing a simple job");
            // The delegate passes its token into every Task.Delay, so a cancelled token ends a
            // delay early instead of letting it run out. The returned string is what the scenario
            // later reads through job.Result.
            var job = jobManager.CreateJob(async (progress, cancellationToken) =>
            {
                progress.Report(0.1f);
                await Task.Delay(100, cancellationToken);
                progress.Report(0.5f);
                await Task.Delay(100, cancellationToken);
                progress.Report(1.0f);
                return "Job completed successfully";
            });

            jobManager.EnqueueJob(job);
            // Result and the statistics are read only after this await, so they describe the
            // finished job rather than one still queued or running.
            await jobManager.WaitForAllJobsToComplete();

            Console.WriteLine($"Job result: {job.Result}");
            Console.WriteLine($"Statistics: {jobManager.Statistics.TotalJobs} total, {jobManager.Statistics.SucceededJobs} succeeded");
        }

        /// <summary>
        /// Test JobManager with configuration options
        /// </summary>
        public static async Task TestJobManagerConfiguration()
        {
            Console.WriteLine("Starting JobManager configuration tests...");

            // HighPerformance is a preset object; the next two lines print what the manager
            // exposes after construction rather than assuming the preset's numbers.
            var config = JobManagerConfig.HighPerformance;
            using var jobManager = new JobManager(config);

            Console.WriteLine($"Max concurrent jobs: {jobManager.MaxConcurrentJobs}");
            Console.WriteLine($"Max retry attempts: {jobManager.MaxRetryAttempts}");

            // Test job with custom config
            var jobConfig = JobConfig.HighPriority.WithJobKey("test-job").WithJobName("High Priority Test");
            
            // jobConfig layers the key "test-job" and a display name onto the HighPriority preset
            // through chained With calls, and is handed to CreateJob as its second argument.
            var job = jobManager.CreateJob(async (progress, cancellationToken) =>
            {
                progress.Report(0.5f);
                await Task.Delay(200, cancellationToken);
                progress.Report(1.0f);
                return "High priority job completed";
            }, jobConfig);

            jobManager.EnqueueJob(job);
            await jobManager.WaitForAllJobsToComplete();

            Console.WriteLine($"High priority job completed with result: {job.Result}");
        }

        /// <summary>
        /// Test concurrency and job queueing
        /// </summary>
        public static async Task TestConcurrencyAndQueue()
        {
            Console.WriteLine("Starting concurrency tests...");

            // Three concurrency slots against the ten jobs enqueued below means the jobs outnumber
            // the slots.
            var config = new JobManagerConfig
            {
                MaxConcurrentJobs = 3,
                MaxRetryAttempts = 2
            };

            using var jobManager = new JobManager(config);

            // Create multiple jobs
            var jobs = new List<Job>();
            
            for (int i = 0; i < 10; i++)
            {
                // jobIndex copies the loop variable, because a C# for loop shares one i across
                // iterations. A lambda capturing i directly would see 10 by the time the job runs.
                var jobIndex = i;
                // Priority i % 3 yields 0,1,2,0,1,2,0,1,2,0, which is four jobs at 0 and three
                // each at 1 and 2.
                var jobConfig = new JobConfig
                {
                    JobKey = $"concurrent-job-{i}",
                    JobName = $"Concurrent Job {i}",
                    Priority = i % 3 // Mix different priorities
                };

                var job = jobManager.CreateJob(async (progress, cancellationToken) =>
                {
                    // The delay grows 50 ms per index: job 0 waits 100 ms twice and job 9 waits
                    // 550 ms twice. The message reports only the job's own sleep time, for example
                    // "Job 9 completed in 1100ms", not any time spent queued.
                    var delay = 100 + (jobIndex * 50); // Variable delay
                    progress.Report(0.3f);
                    await Task.Delay(delay, cancellationToken);
                    progress.Report(0.7f);
                    await Task.Delay(delay, cancellationToken);
                    progress.Report(1.0f);
                    return $"Job {jobIndex} completed in {delay * 2}ms";
                }, jobConfig);

                // Jobs are also kept in a local list, because the results are counted from these
                // references after the wait.
                jobs.Add(job);
                jobManager.EnqueueJob(job);
            }

            // Monitor queue status
            var startTime = DateTime.Now;
            // Run one at a time, the jobs would sleep a combined 6500 ms, which is twice the sum
            // of 100+50i for i = 0..9. Comparing the measured span to that figure shows how much
            // the runs overlapped.
            await jobManager.WaitForAllJobsToComplete();
            var endTime = DateTime.Now;

            Console.WriteLine($"All {jobs.Count} jobs completed in {(endTime - startTime).TotalMilliseconds}ms");
            // The Statistics object is interpolated directly, so this line prints whatever its
            // ToString produces.
            Console.WriteLine($"Statistics: {jobManager.Statistics}");

            // Check results
            var completedJobs = jobs.Count(j => j.IsCompleted && j.Result != null);
            // The count includes only jobs that report IsCompleted and also have a non-null
            // Result.
            Console.WriteLine($"Completed jobs: {completedJobs}/{jobs.Count}");
        }

        /// <summary>
        /// Test job duplication policies
        /// </summary>
        public static async Task TestDuplicationPolicies()
        {
            Console.WriteLine("Starting duplication policy tests...");

            // One manager serves all three sub-scenarios. Each uses its own key and ends with a
            // wait, so jobs from one sub-scenario are done before the next enqueues.
            using var jobManager = new JobManager();

            // Test 1: None policy - should allow duplicates
            Console.WriteLine("Test 1: None policy - allowing duplicates");
            // job1 and job2 are built with the same JobKey "duplicate-test", which is what makes
            // the second enqueue a duplicate.
            var job1 = jobManager.CreateJob(async (progress, cancellationToken) =>
            {
                await Task.Delay(200, cancellationToken);
                return "First job";
            }, new JobConfig { JobKey = "duplicate-test" });

            var job2 = jobManager.CreateJob(async (progress, cancellationToken) =>
            {
                await Task.Delay(200, cancellationToken);
                return "Second job";
            }, new JobConfig { JobKey = "duplicate-test" });

            // Both enqueues pass DuplicationEnqueuePolicy.None, the case whose label expects both
            // jobs to run.
            jobManager.EnqueueJob(job1, DuplicationEnqueuePolicy.None);
            jobManager.EnqueueJob(job2, DuplicationEnqueuePolicy.None);

            await jobManager.WaitForAllJobsToComplete();
            Console.WriteLine($"Both jobs completed: {job1.Result}, {job2.Result}");

            // Test 2: Ignore policy - should ignore duplicate
            Console.WriteLine("Test 2: Ignore policy - ignoring duplicates");
            var job3 = jobManager.CreateJob(async (progress, cancellationToken) =>
            {
                await Task.Delay(300, cancellationToken);
                return "Third job";
            }, new JobConfig { JobKey = "ignore-test" });

            var job4 = jobManager.CreateJob(async (progress, cancellationToken) =>
            {
                await Task.Delay(100, cancellationToken);
                return "Fourth job (should be ignored)";
            }, new JobConfig { JobKey = "ignore-test" });

            jobManager.EnqueueJob(job3, DuplicationEnqueuePolicy.Ignore);
            // job4 repeats job3's key under the Ignore policy, and its returned text labels it as
            // the one expected to be dropped.
            jobManager.EnqueueJob(job4, DuplicationEnqueuePolicy.Ignore);

            await jobManager.WaitForAllJobsToComplete();
            // A null Result interpolates as an empty string, so a job that never produced a value
            // shows as a blank after the comma.
            Console.WriteLine($"Jobs completed: {job3.Result}, {job4.Result}");

            // Test 3: Reject policy - should throw exception for duplicate
            Console.WriteLine("Test 3: Reject policy - rejecting duplicates");
            var job5 = jobManager.CreateJob(async (progress, cancellationToken) =>
            {
                await Task.Delay(200, cancellationToken);
                return "Fifth job";
            }, new JobConfig { JobKey = "reject-test" });

            var job6 = jobManager.CreateJob(async (progress, cancellationToken) =>
            {
                await Task.Delay(200, cancellationToken);
                return "Sixth job (should be rejected)";
            }, new JobConfig { JobKey = "reject-test" });

            // job5 goes in first, so job6 is the duplicate that meets the Reject policy.
            jobManager.EnqueueJob(job5, DuplicationEnqueuePolicy.Reject);
            
            try
            {
                // Only InvalidOperationException is caught here. Any other exception type leaves
                // this method and lands in RunAllTests' catch, which skips every later scenario.
                jobManager.EnqueueJob(job6, DuplicationEnqueuePolicy.Reject);
                // This line runs only if the enqueue above returned without throwing.
                Console.WriteLine("Expected exception was not thrown!");
            }
            catch (InvalidOperationException ex)
            {
                Console.WriteLine($"Expected exception caught: {ex.Message}");
            }

            // The wait is still needed after the catch, because job5 was enqueued before the
            // rejected call.
            await jobManager.WaitForAllJobsToComplete();
            Console.WriteLine($"Job completed: {job5.Result}");
        }

        /// <summary>
        /// Test job retry logic
        /// </summary>
        public static async Task TestRetryLogic()
        {
            Console.WriteLine("Starting retry logic tests...");

            // MaxRetryAttempts is 3 here, and the job below needs its delegate invoked three times
            // to succeed.
            var config = new JobManagerConfig
            {
                MaxRetryAttempts = 3,
                MaxConcurrentJobs = 2
            };

            using var jobManager = new JobManager(config);

            // Test job that fails twice then succeeds
            var attemptCount = 0;
            // attemptCount lives outside the delegate, so it counts every invocation of the same
            // delegate across re-runs.
            var retryJob = jobManager.CreateJob(async (progress, cancellationToken) =>
            {
                attemptCount++;
                progress.Report(0.5f);
                await Task.Delay(100, cancellationToken);
                
                // Trace: call 1 sees 1 and throws, call 2 sees 2 and throws, and call 3 sees 3 and
                // returns "Job succeeded on attempt 3". Fewer than three invocations leaves no
                // result.
                if (attemptCount < 3)
                {
                    throw new InvalidOperationException($"Attempt {attemptCount} failed");
                }
                
                progress.Report(1.0f);
                return $"Job succeeded on attempt {attemptCount}";
            }, new JobConfig { JobKey = "retry-test" });

            jobManager.EnqueueJob(retryJob);
            await jobManager.WaitForAllJobsToComplete();

            Console.WriteLine($"Job result: {retryJob.Result}");
            Console.WriteLine($"Total attempts: {attemptCount}");
            Console.WriteLine($"Statistics: {jobManager.Statistics.FailedJobs} failed, {jobManager.Statistics.SucceededJobs} succeeded");

            // Test job that always fails
            var failAttemptCount = 0;
            // failJob throws on every call, so failAttemptCount ends at the number of times the
            // manager invoked it.
            var failJob = jobManager.CreateJob(async (progress, cancellationToken) =>
            {
                failAttemptCount++;
                progress.Report(0.5f);
                await Task.Delay(50, cancellationToken);
                throw new InvalidOperationException($"Always fails - attempt {failAttemptCount}");
            }, new JobConfig { JobKey = "always-fail-test" });

            jobManager.EnqueueJob(failJob);
            await jobManager.WaitForAllJobsToComplete();

            Console.WriteLine($"Failing job attempts: {failAttemptCount}");
            // Count() is the LINQ extension over whatever sequence GetFailedJobs returns, hence
            // the System.Linq import.
            Console.WriteLine($"Failed jobs in history: {jobManager.GetFailedJobs().Count()}");
        }

        /// <summary>
        /// Test job timeout and cancellation
        /// </summary>
        public static async Task TestCancellationAndTimeout()
        {
            Console.WriteLine("Starting cancellation and timeout tests...");

            using var jobManager = new JobManager();

            // Test 1: Job timeout
            Console.WriteLine("Test 1: Job timeout");
            // The job sleeps 2000 ms against a configured Timeout of 500 ms. Because the delay
            // observes the token, a cancellation at the timeout ends it early.
            var timeoutJob = jobManager.CreateJob(async (progress, cancellationToken) =>
            {
                progress.Report(0.1f);
                await Task.Delay(2000, cancellationToken); // Long delay
                progress.Report(1.0f);
                return "Should not reach here";
            }, new JobConfig 
            { 
                JobKey = "timeout-test",
                Timeout = TimeSpan.FromMilliseconds(500) // Short timeout
            });

            // This is the manager's first job, so the FailedJobs figure printed after the wait
            // covers only this timeout case.
            jobManager.EnqueueJob(timeoutJob);
            await jobManager.WaitForAllJobsToComplete();

            Console.WriteLine($"Timeout job completed: {timeoutJob.IsCompleted}");
            Console.WriteLine($"Failed jobs: {jobManager.Statistics.FailedJobs}");

            // Test 2: Manual cancellation
            Console.WriteLine("Test 2: Manual job cancellation");
            var cancelJob = jobManager.CreateJob(async (progress, cancellationToken) =>
            {
                progress.Report(0.1f);
                await Task.Delay(1000, cancellationToken);
                progress.Report(1.0f);
                return "Should not reach here";
            }, new JobConfig { JobKey = "cancel-test" });

            jobManager.EnqueueJob(cancelJob);
            
            // Cancel after a short delay
            await Task.Delay(200);
            // The cancel comes 200 ms into a 1000 ms sleep and looks the job up by its key string.
            // The returned value is printed as the cancellation result.
            var cancelled = jobManager.CancelJob("cancel-test");
            Console.WriteLine($"Job cancellation result: {cancelled}");

            await jobManager.WaitForAllJobsToComplete();
            Console.WriteLine($"Cancelled job completed: {cancelJob.IsCompleted}");

            // Test 3: Stop all jobs
            Console.WriteLine("Test 3: Stop all jobs");
            var jobs = new List<Job>();
            // Five 2000 ms jobs are queued, and a 300 ms pause lets some begin before StopAllJobs,
            // so the stop meets a mix of running and waiting jobs.
            for (int i = 0; i < 5; i++)
            {
                var jobIndex = i;
                var job = jobManager.CreateJob(async (progress, cancellationToken) =>
                {
                    progress.Report(0.1f);
                    await Task.Delay(2000, cancellationToken);
                    progress.Report(1.0f);
                    return $"Job {jobIndex} completed";
                }, new JobConfig { JobKey = $"stop-test-{i}" });
                
                jobs.Add(job);
                jobManager.EnqueueJob(job);
            }

            await Task.Delay(300); // Let some jobs start
            jobManager.StopAllJobs();
            await jobManager.WaitForAllJobsToComplete();

            // Counting IsCompleted after the wait shows how many of the five reached a completed
            // state once stopped.
            var completedAfterStop = jobs.Count(j => j.IsCompleted);
            Console.WriteLine($"Jobs completed after stop: {completedAfterStop}/{jobs.Count}");
        }

        /// <summary>
        /// Test job pausing and resuming
        /// </summary>
        public static async Task TestPauseAndResume()
        {
            Console.WriteLine("Starting pause and resume tests...");

            using var jobManager = new JobManager();

            // Create some jobs
            var jobs = new List<Job>();
            // All three 500 ms jobs are enqueued before the pause call, so any job picked up in
            // that gap may already be running when processing pauses.
            for (int i = 0; i < 3; i++)
            {
                var jobIndex = i;
                var job = jobManager.CreateJob(async (progress, cancellationToken) =>
                {
                    progress.Report(0.1f);
                    await Task.Delay(500, cancellationToken);
                    progress.Report(1.0f);
                    return $"Pause test job {jobIndex}";
                }, new JobConfig { JobKey = $"pause-test-{i}" });
                
                jobs.Add(job);
                jobManager.EnqueueJob(job);
            }

            // Pause job processing
            Console.WriteLine("Pausing job processing...");
            // Pausing follows the enqueues, which leaves the printed RunningJobCount to show what
            // was already in flight.
            jobManager.PauseJobProcessing();
            
            Console.WriteLine($"Is paused: {jobManager.IsJobProcessingPaused()}");

            // Give some time for pause to take effect
            await Task.Delay(200);

            // The count is read 200 ms after pausing, still inside a 500 ms job's sleep, so a job
            // that started before the pause would still be counted.
            var runningJobsWhilePaused = jobManager.RunningJobCount;
            Console.WriteLine($"Running jobs while paused: {runningJobsWhilePaused}");

            // Resume job processing
            Console.WriteLine("Resuming job processing...");
            jobManager.ResumeJobProcessing();
            
            Console.WriteLine($"Is paused: {jobManager.IsJobProcessingPaused()}");

            // The wait follows the resume; awaiting completion while paused would depend on queued
            // jobs being able to finish.
            await jobManager.WaitForAllJobsToComplete();

            var completedJobs = jobs.Count(j => j.IsCompleted);
            Console.WriteLine($"Jobs completed after resume: {completedJobs}/{jobs.Count}");
        }

        /// <summary>
        /// Test job statistics and monitoring
        /// </summary>
        public static async Task TestStatisticsTracking()
        {
            Console.WriteLine("Starting statistics tracking tests...");

            // Two slots and two retry attempts govern the three succeeding jobs and the one
            // always-failing job.
            var config = new JobManagerConfig
            {
                MaxConcurrentJobs = 2,
                MaxRetryAttempts = 2
            };

            using var jobManager = new JobManager(config);

            // Create jobs with different outcomes
            var jobs = new List<Job>();

            // Successful jobs
            for (int i = 0; i < 3; i++)
            {
                var jobIndex = i;
                var job = jobManager.CreateJob(async (progress, cancellationToken) =>
                {
                    progress.Report(0.5f);
                    await Task.Delay(100, cancellationToken);
                    progress.Report(1.0f);
                    return $"Success job {jobIndex}";
                }, new JobConfig { JobKey = $"success-{i}" });
                
                jobs.Add(job);
                jobManager.EnqueueJob(job);
            }

            // Failing job (will be retried)
            var failJob = jobManager.CreateJob(async (progress, cancellationToken) =>
            {
                progress.Report(0.5f);
                await Task.Delay(100, cancellationToken);
                throw new InvalidOperationException("This job always fails");
            }, new JobConfig { JobKey = "always-fail" });
            
            // failJob joins the same list as the successes, although only its key is looked up
            // later.
            jobs.Add(failJob);
            jobManager.EnqueueJob(failJob);

            // Check statistics before completion
            var initialStats = jobManager.Statistics.GetSnapshot();
            // This snapshot is taken right after enqueuing and before the wait, so it and the
            // final snapshot bracket the run.
            Console.WriteLine($"Initial stats: {initialStats}");

            await jobManager.WaitForAllJobsToComplete();

            // Check final statistics
            var finalStats = jobManager.Statistics.GetSnapshot();
            Console.WriteLine($"Final stats: {finalStats}");
            // The rates are formatted to two decimals followed by a literal percent sign; no
            // scaling happens here.
            Console.WriteLine($"Success rate: {finalStats.SuccessRate:F2}%");
            Console.WriteLine($"Failure rate: {finalStats.FailureRate:F2}%");

            // Check job statuses
            var allStatuses = jobManager.GetAllJobStatuses();
            // Each entry is rendered as key=value and joined with commas, for example
            // "success-0=<status>".
            Console.WriteLine($"Job statuses: {string.Join(", ", allStatuses.Select(kv => $"{kv.Key}={kv.Value}"))}");

            // Check individual job status
            var successStatus = jobManager.GetJobStatus("success-0");
            // Statuses are looked up by the JobKey strings given at creation, one success key and
            // the failing key.
            var failStatus = jobManager.GetJobStatus("always-fail");
            Console.WriteLine($"Success job status: {successStatus}");
            Console.WriteLine($"Fail job status: {failStatus}");
        }

        /// <summary>
        /// Test job events and progress reporting
        /// </summary>
        public static async Task TestEventsAndProgress()
        {
            Console.WriteLine("Starting events and progress tests...");

            using var jobManager = new JobManager();

            // Handlers only append to these lists, and everything is printed after the wait so
            // output is not interleaved with job execution.
            var events = new List<string>();
            var progressUpdates = new List<float>();

            // Set up event handlers
            jobManager.JobStart += job => events.Add($"Job {job.JobKey} started");
            // The completion handler reads job.Result inside the event, so the logged text depends
            // on the result being set by the time the event fires.
            jobManager.JobCompleted += job => events.Add($"Job {job.JobKey} completed with result: {job.Result}");
            jobManager.JobError += (job, ex) => events.Add($"Job {job.JobKey} failed: {ex.Message}");
            // Per-job progress arrives in the 0..1 range the delegates report and is scaled by
            // 100, so 0.3 is logged as "30.0%".
            jobManager.JobProgress += (job, progress) =>
            {
                progressUpdates.Add(progress);
                events.Add($"Job {job.JobKey} progress: {progress * 100f:F1}%");
            };
            // Total progress is printed with F1 and a percent sign without the ×100 scaling used
            // for per-job progress.
            jobManager.Progress += (totalProgress) => events.Add($"Total progress: {totalProgress:F1}%");

            // Create job with detailed progress reporting
            var job = jobManager.CreateJob(async (progress, cancellationToken) =>
            {
                // Five reports are made, so if each is delivered the update list reads "10.0%,
                // 30.0%, 60.0%, 90.0%, 100.0%".
                progress.Report(0.1f);
                await Task.Delay(100, cancellationToken);
                progress.Report(0.3f);
                await Task.Delay(100, cancellationToken);
                progress.Report(0.6f);
                await Task.Delay(100, cancellationToken);
                progress.Report(0.9f);
                await Task.Delay(100, cancellationToken);
                progress.Report(1.0f);
                return "Progress test completed";
            }, new JobConfig { JobKey = "progress-test" });

            jobManager.EnqueueJob(job);
            await jobManager.WaitForAllJobsToComplete();

            Console.WriteLine($"Events captured: {events.Count}");
            foreach (var evt in events)
            {
                Console.WriteLine($"  {evt}");
            }

            // The float list is rendered the same way as the per-job event text: times 100, one
            // decimal.
            Console.WriteLine($"Progress updates: {string.Join(", ", progressUpdates.Select(p => $"{p * 100f:F1}%"))}");
        }

        /// <summary>
        /// Test job cleanup and history management
        /// </summary>
        public static async Task TestCleanupAndHistory()
        {
            Console.WriteLine("Starting cleanup and history tests...");

            // Five successes against a limit of 3 and four failures against a limit of 2 make the
            // printed counts show whether history was trimmed. A single slot runs the jobs one
            // after another.
            var config = new JobManagerConfig
            {
                MaxCompletedJobsHistory = 3, // Small limit for testing
                MaxFailedJobsHistory = 2,
                MaxConcurrentJobs = 1
            };

            using var jobManager = new JobManager(config);

            // Create more jobs than history limit
            var jobs = new List<Job>();
            
            // Successful jobs
            for (int i = 0; i < 5; i++)
            {
                var jobIndex = i;
                var job = jobManager.CreateJob(async (progress, cancellationToken) =>
                {
                    progress.Report(0.5f);
                    await Task.Delay(50, cancellationToken);
                    progress.Report(1.0f);
                    return $"Success job {jobIndex}";
                }, new JobConfig { JobKey = $"cleanup-success-{i}" });
                
                jobs.Add(job);
                jobManager.EnqueueJob(job);
            }

            // Failing jobs
            for (int i = 0; i < 4; i++)
            {
                var jobIndex = i;
                // Every failing job throws after its 50 ms delay, and the message carries its
                // index so entries can be told apart.
                var job = jobManager.CreateJob(async (progress, cancellationToken) =>
                {
                    progress.Report(0.5f);
                    await Task.Delay(50, cancellationToken);
                    throw new InvalidOperationException($"Fail job {jobIndex}");
                }, new JobConfig { JobKey = $"cleanup-fail-{i}" });
                
                jobs.Add(job);
                jobManager.EnqueueJob(job);
            }

            await jobManager.WaitForAllJobsToComplete();

            // Each line prints the manager's count next to the configured limit from the same
            // config object.
            Console.WriteLine($"Completed jobs in history: {jobManager.CompletedJobCount} (limit: {config.MaxCompletedJobsHistory})");
            Console.WriteLine($"Failed jobs in history: {jobManager.FailedJobCount} (limit: {config.MaxFailedJobsHistory})");

            // Test manual cleanup
            Console.WriteLine("Testing manual cleanup...");
            // Both history lists are cleared explicitly, and the next line prints the counts again
            // for comparison.
            jobManager.ClearCompletedJobsHistory();
            jobManager.ClearFailedJobsHistory();

            Console.WriteLine($"After manual cleanup - Completed: {jobManager.CompletedJobCount}, Failed: {jobManager.FailedJobCount}");
        }

        /// <summary>
        /// Test job manager disposal and cleanup
        /// </summary>
        public static async Task TestDisposalAndCleanup()
        {
            Console.WriteLine("Starting disposal and cleanup tests...");

            // Test 1: Normal disposal
            Console.WriteLine("Test 1: Normal disposal");
            // There is no using declaration here, because the variable is disposed by hand and
            // then reassigned to a second manager.
            var jobManager = new JobManager();

            var job = jobManager.CreateJob(async (progress, cancellationToken) =>
            {
                progress.Report(0.5f);
                await Task.Delay(200, cancellationToken);
                progress.Report(1.0f);
                return "Disposal test job";
            }, new JobConfig { JobKey = "disposal-test" });

            jobManager.EnqueueJob(job);
            // Dispose is called immediately after enqueuing, with no wait, so the 200 ms job may
            // still be queued or running.
            jobManager.Dispose();

            Console.WriteLine("JobManager disposed");

            // Test 2: Disposal with running jobs
            Console.WriteLine("Test 2: Disposal with running jobs");
            // The variable now points at a new manager; the first one was already disposed above.
            jobManager = new JobManager();

            var longJob = jobManager.CreateJob(async (progress, cancellationToken) =>
            {
                progress.Report(0.1f);
                await Task.Delay(1000, cancellationToken); // Long job
                progress.Report(1.0f);
                return "Long running job";
            }, new JobConfig { JobKey = "long-job" });

            jobManager.EnqueueJob(longJob);
            
            // Let job start
            await Task.Delay(100);
            
            // Dispose while job is running
            jobManager.Dispose();
            
            // The outcome of longJob is never read; this scenario only checks that disposal
            // returns while a job is mid-sleep.
            Console.WriteLine("JobManager disposed with running job");
        }

        /// <summary>
        /// Test the UniqueTaskRunner with different scenarios
        /// </summary>
        public static async Task TestUniqueTaskRunner()
        {
            Console.WriteLine("Starting UniqueTaskRunner tests...");

            var executionCount = 0;
            // Work is keyed by string. executionCount is incremented with Interlocked because
            // invocations for different keys can run at the same time.
            using var taskRunner = new UniqueTaskRunner<string>(async key =>
            {
                Interlocked.Increment(ref executionCount);
                Console.WriteLine($"Task {key} started (execution #{executionCount})");
                await Task.Delay(500); // Simulate work
                Console.WriteLine($"Task {key} completed");
            });

            // Run same task multiple times concurrently
            Console.WriteLine("Test 1: Running same task multiple times");
            // All three calls use the same key and are started without awaiting in between, so
            // they overlap, and the printed label expects a single execution.
            var tasks = new Task[3];
            for (int i = 0; i < 3; i++)
            {
                tasks[i] = taskRunner.RunAsync("test-key");
            }

            await Task.WhenAll(tasks);
            Console.WriteLine($"Execution count: {executionCount} (should be 1)");

            // Run different tasks
            Console.WriteLine("Test 2: Running different tasks");
            // Two distinct keys, so the expected count rises by two: 1 + 2 = 3.
            var task1 = taskRunner.RunAsync("key1");
            var task2 = taskRunner.RunAsync("key2");

            await Task.WhenAll(task1, task2);
            Console.WriteLine($"Execution count: {executionCount} (should be 3)");

            // Check running status
            Console.WriteLine("Test 3: Check if task is running");
            var longTask = taskRunner.RunAsync("long-task");
            await Task.Delay(100); // Let it start
            // The check runs 100 ms into a 500 ms body, so the key should still be active when
            // queried.
            var isRunning = taskRunner.IsTaskRunning("long-task");
            Console.WriteLine($"Long task is running: {isRunning}");
            await longTask; // Wait for completion

            // If the earlier expectations held, this prints 4: one for the shared key, two for
            // key1 and key2, and one for long-task.
            Console.WriteLine($"Final execution count: {executionCount}");
        }

        /// <summary>
        /// Run all JobManager tests comprehensively
        /// </summary>
        public static async Task RunAllTests()
        {
            Console.WriteLine("=== Starting comprehensive JobManager tests ===");

            // The catch prints the message and stack trace but does not rethrow, so callers of
            // RunAllTests see it complete normally even when a scenario fails.
            try
            {
                // The scenarios are awaited in sequence, and a thrown exception stops the
                // remaining ones, so later output is missing after a failure.
                await TestBasicJobManager();
                await TestJobManagerConfiguration();
                await TestConcurrencyAndQueue();
                await TestDuplicationPolicies();
                await TestRetryLogic();
                await TestCancellationAndTimeout();
                await TestPauseAndResume();
                await TestStatisticsTracking();
                await TestEventsAndProgress();
                await TestCleanupAndHistory();
                await TestDisposalAndCleanup();
                await TestUniqueTaskRunner();

                Console.WriteLine("=== All JobManager tests completed successfully ===");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Test failed: {ex.Message}");
                Console.WriteLine($"Stack trace: {ex.StackTrace}");
            }
        }
    }
}
