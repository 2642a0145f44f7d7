/*
 * States a job manager can be in; Idle is the default value, zero.
 */
namespace Elrenex.Core.Jobs;

public enum JobManagerState
{
    Idle,
    Processing,
    Paused,
    Stopped,
}
