/*
 * Describes a download's total size, optional segment count, and the indexes of segments already
 * finished.
 */
using System.Collections.Concurrent;

namespace Elrenex.Core.Download;

public class Metadata
{
    public long TotalSize { get; set; }
    public int? SegmentCount { get; set; }
    /// <summary>
    /// ConcurrentBag lets several tasks add indexes at once without locking, but it keeps
    /// duplicates and has no order.
    /// </summary>
    public ConcurrentBag<int> CompletedSegments { get; set; } = new();

    public Metadata(long totalSize, int? segmentCount)
    {
        TotalSize = totalSize;
        SegmentCount = segmentCount;
    }
}
