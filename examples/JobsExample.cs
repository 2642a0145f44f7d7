/*
 * Runs the library's own TestJobManager suite, then builds a job manager through AddJobManager
 * with at most two concurrent jobs. It enqueues one job that waits, reports full progress and
 * returns a string, awaits it by its ID, and prints the status looked up by its key.
 */
using System;
using System.Threading.Tasks;
using Elrenex.Core.Jobs;
using Elrenex.Core.Jobs.Test;
using Microsoft.Extensions.DependencyInjection;

namespace Examples;

public static class JobsExample
{
    public static async Task Run()
    {
        await TestJobManager.RunAllTests();

        Console.WriteLine("=== IJobManager through AddJobManager ===");
        // Disposing the provider at the end of Run disposes the services it created.
        using var provider = new ServiceCollection()
            .AddJobManager(config => config.MaxConcurrentJobs = 2)
            .BuildServiceProvider();
        var jobManager = provider.GetRequiredService<IJobManager>();
        var job = jobManager.CreateJob(async (progress, cancellationToken) =>
        {
            // Passing the token lets cancelling the job end the wait with an exception instead of
            // running to completion.
            await Task.Delay(100, cancellationToken);
            progress.Report(1f);
            return "done through DI";
        }, new JobConfig { JobKey = "di-job" });
        jobManager.EnqueueJob(job);
        Console.WriteLine($"Job {job.JobID} result: {await jobManager.WaitAsync(job.JobID)}, status: {jobManager.GetJobStatus("di-job")}");
    }
}
