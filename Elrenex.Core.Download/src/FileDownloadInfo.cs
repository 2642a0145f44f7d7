/*
 * Holds whether a file supports range downloads and its total size in bytes.
 */
namespace Elrenex.Core.Download;

public class FileDownloadInfo
{
    public bool IsRangeDownloadSupported { get; set; }
    public long TotalBytes { get; set; }
}
