/*
 * Lifecycle states of a job; default(JobStatus) is Unknown, value zero.
 */
namespace Elrenex.Core.Jobs;

public enum JobStatus
{
    Unknown,
    Running,
    Queued,
    Completed,
    Failed,
    Cancelled,
    Paused
}
