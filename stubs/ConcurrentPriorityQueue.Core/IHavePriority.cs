// Stand-in for the ConcurrentPriorityQueue package (not served here): only what Job uses.
namespace ConcurrentPriorityQueue.Core;

/// <summary>
/// An item that a priority queue orders by its Priority.
/// </summary>
public interface IHavePriority<out T>
{
    T Priority { get; }
}
