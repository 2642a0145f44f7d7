/*
 * Holds the settings for a download: segment counts and sizes, per-server limit, throughput cap,
 * buffer size, resume switch, retry count, timeout and a request callback.
 */
namespace Elrenex.Core.Download;

public class Options
{
    public int? SegmentCount { get; set; }
    public int MaxSegmentsPerServer { get; set; } = 8;
    public long? MaximumBytesPerSecond { get; set; }
    public long OptimalSegmentSize { get; set; } = 10 * 1024 * 1024; // 10MB
    public int MinSegments { get; set; } = 1;
    public int BufferBlockSize { get; set; } = 8192; // 8KB
    public bool EnableResume { get; set; } = true;
    public int MaxTryAgainOnFailover { get; set; } = 3;
    public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(30);
    public Action<HttpRequestMessage>? RequestConfiguration { get; set; }

    /// <summary>
    /// Creates a copy of these options.
    /// </summary>
    public Options Clone()
    {
        // Each property is copied one by one, so a new property must be added here too. The
        // RequestConfiguration delegate is shared, not duplicated, so both copies invoke the same
        // callback.
        return new Options
        {
            SegmentCount = SegmentCount,
            MaxSegmentsPerServer = MaxSegmentsPerServer,
            MaximumBytesPerSecond = MaximumBytesPerSecond,
            OptimalSegmentSize = OptimalSegmentSize,
            MinSegments = MinSegments,
            BufferBlockSize = BufferBlockSize,
            EnableResume = EnableResume,
            MaxTryAgainOnFailover = MaxTryAgainOnFailover,
            Timeout = Timeout,
            RequestConfiguration = RequestConfiguration
        };
    }
}
