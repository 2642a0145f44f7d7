/*
 * Options that EnqueueJob takes for handling duplicate jobs; RejectIfInProgressOrQueued shares
 * Reject's value, so the two compare equal.
 */
namespace Elrenex.Core.Jobs;

public enum DuplicationEnqueuePolicy
{
    None,
    Ignore,
    Reject,
    Replace,
    NoDuplicate,
    RejectIfInProgressOrQueued = Reject
}
