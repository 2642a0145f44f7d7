/*
 * Runs the download stack against a local BytesServer, which serves BytesServer.Content(n) for any
 * size n. It covers the segmented HTTP client (whole and segmented downloads, resuming from the
 * .dlmeta record, cancelling and resuming, cancelling one segment, bandwidth limits), the
 * DownloadManager driven by a JobManager (deduplication, cancelling by id or key, status and
 * results), the file cache and its age check, destination naming, and how failures are wrapped.
 * Each test gets its own temp folder and server, and Dispose removes both.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using DownloadTestServer;
using Elrenex.Core.Download;
using Elrenex.Core.Download.Caching;
using Elrenex.Core.Download.Exceptions;
using Elrenex.Core.Download.Request;
using Elrenex.Core.Download.RequestHandler;
using Elrenex.Core.Jobs;
using Newtonsoft.Json;
using Xunit;

namespace Tests;

public sealed class DownloadTests : IDisposable
{
    /// <summary>
    /// Port 0 lets the system choose a free port, which is read back through Port.
    /// </summary>
    private readonly BytesServer _server = new BytesServer(0);
    private readonly string _dir = Directory.CreateTempSubdirectory("download-tests").FullName;

    private string Url(int size) => $"http://127.0.0.1:{_server.Port}/bytes/{size}";

    public void Dispose()
    {
        _server.Dispose();
        Directory.Delete(_dir, recursive: true);
    }

    [Theory]
    [InlineData(1)]
    [InlineData(4)]
    public async Task SingleAndSegmentedDownloadsGiveTheServersBytes(int segments)
    {
        using var client = new HttpFileDownloadClient(new HttpClient());
        var file = Path.Combine(_dir, "file.bin");
        // 300_001 does not divide evenly by 4, so the segmented case also covers segments of
        // unequal length.
        await client.MakeDownload(Url(300_001), file, new Options { SegmentCount = segments }).StartAsync();
        Assert.Equal(BytesServer.Content(300_001), File.ReadAllBytes(file));
        // After a successful download the resume record next to the file is removed.
        Assert.False(File.Exists(file + ".dlmeta"));
    }

    [Fact]
    public async Task DownloadAsyncWritesTheFileWhereItSays()
    {
        using var client = new HttpFileDownloadClient(new HttpClient());
        // A bare file name is given. The returned value is taken as the saved path, read back and
        // deleted.
        var saved = (string)await client.DownloadAsync(new FileDownloadRequest(Url(10), "download-tests-bare-name.bin"));
        Assert.Equal(BytesServer.Content(10), File.ReadAllBytes(saved));
        File.Delete(saved);
    }

    [Fact]
    public async Task ResumeSkipsSegmentsTheRecordMarksDone()
    {
        const int size = 4000;
        var file = Path.Combine(_dir, "resume.bin");
        File.WriteAllBytes(file, Enumerable.Repeat((byte)0xAA, size).ToArray());
        var metadata = new Metadata(size, 4);
        // Four segments of 4000 bytes are 1000 bytes each, so segments 0 and 1 cover the first
        // 2000 bytes.
        metadata.CompletedSegments.Add(0);
        metadata.CompletedSegments.Add(1);
        File.WriteAllText(file + ".dlmeta", JsonConvert.SerializeObject(metadata));

        using var client = new HttpFileDownloadClient(new HttpClient());
        await client.MakeDownload(Url(size), file, new Options { SegmentCount = 4 }).StartAsync();

        var bytes = File.ReadAllBytes(file);
        // Those 2000 bytes keep the 0xAA fill, which shows the segments marked done were not
        // fetched again.
        Assert.All(bytes.Take(2000), b => Assert.Equal(0xAA, b));
        Assert.Equal(BytesServer.Content(size).Skip(2000), bytes.Skip(2000));
        Assert.False(File.Exists(file + ".dlmeta"));
    }

    [Fact]
    public async Task CancelledSegmentedDownloadStopsAndResumesWithItsOwnEvents()
    {
        const int size = 4 * 40960;
        using var client = new HttpFileDownloadClient(new HttpClient());
        var file = Path.Combine(_dir, "paused.bin");
        // 163840 bytes at 81920 bytes per second takes at least two seconds, so the 300 ms
        // cancellation lands mid-download.
        var operation = client.MakeDownload(Url(size), file, new Options { SegmentCount = 4, MaximumBytesPerSecond = 81920, BufferBlockSize = 8192 });
        var metadataEvents = 0;
        operation.MetaDataDetermined += _ => metadataEvents++;
        using var cancel = new CancellationTokenSource(300);
        // Cancellation surfaces as DownloadRequestException. It leaves a record with fewer than
        // four segments done.
        await Assert.ThrowsAsync<DownloadRequestException>(() => operation.StartAsync(cancel.Token));
        Assert.True(JsonConvert.DeserializeObject<Metadata>(File.ReadAllText(file + ".dlmeta"))!.CompletedSegments.Count < 4);

        // Resume continues the same operation object, whose Task then runs to completion.
        operation.Resume();
        await operation.Task!;
        Assert.Equal(BytesServer.Content(size), File.ReadAllBytes(file));
        await client.MakeDownload(Url(100), Path.Combine(_dir, "later.bin"), new Options { SegmentCount = 2 }).StartAsync();
        // The test expects two metadata events on this operation and none from the later download
        // started on the same client.
        Assert.Equal(2, metadataEvents);
    }

    [Fact]
    public async Task CancelSegmentStopsThatSegmentOnly()
    {
        const int size = 4 * 40960;
        using var client = new HttpFileDownloadClient(new HttpClient());
        var file = Path.Combine(_dir, "segments.bin");
        var options = new Options { SegmentCount = 4, MaximumBytesPerSecond = 81920, BufferBlockSize = 8192 };
        var download = client.MakeDownload(Url(size), file, options).StartAsync();
        await Task.Delay(300);
        // After cancelling only segment 3, the download still completes: the first three segments
        // match and the last one does not.
        client.CancelSegment(3);
        await download;
        var expected = BytesServer.Content(size);
        var bytes = File.ReadAllBytes(file);
        Assert.Equal(expected.Take(3 * 40960), bytes.Take(3 * 40960));
        Assert.NotEqual(expected.Skip(3 * 40960), bytes.Skip(3 * 40960));
    }

    [Fact]
    public async Task BandwidthLimitSetsALowerBoundOnTime()
    {
        using var client = new HttpFileDownloadClient(new HttpClient());
        var options = new Options { SegmentCount = 1, MaximumBytesPerSecond = 40960, BufferBlockSize = 1024 };
        var watch = Stopwatch.StartNew();
        await client.MakeDownload(Url(20480), Path.Combine(_dir, "slow.bin"), options).StartAsync();
        // 20480 bytes at 40960 bytes per second is 500 ms. The check allows 450 ms for timer
        // slack.
        Assert.True(watch.ElapsedMilliseconds >= 450, $"took {watch.ElapsedMilliseconds} ms");
    }

    [Fact]
    public async Task DownloadManagerRunsRequestsThroughTheirHandler()
    {
        // With a single concurrent job, requests run one at a time.
        using var jobManager = new JobManager(new JobManagerConfig { MaxConcurrentJobs = 1 });
        var manager = new DownloadManager(jobManager);
        using var client = new HttpFileDownloadClient(new HttpClient());
        manager.RegisterRequestHandlerFactory<FileDownloadRequest, string>(() => new FileDownloadHandler(client));
        Assert.True(manager.IsHandlerFactoryRegistered<FileDownloadRequest>());
        var progress = new ConcurrentBag<float>();
        var completed = new ConcurrentBag<int>();
        manager.DownloadProgressChanged += (id, p) => progress.Add(p);
        manager.DownloadCompleted += (id, ok, message) => completed.Add(id);

        var file = Path.Combine(_dir, "managed.bin");
        var request = new FileDownloadRequest(Url(1_000_000), file);
        var id = manager.Enqueue(request);
        // An identical request, with the same URL and path, gets the id of the job already queued.
        Assert.Equal(id, manager.Enqueue(new FileDownloadRequest(Url(1_000_000), file)));

        // The result is the full path of the saved file.
        Assert.Equal(Path.GetFullPath(file), await manager.WaitAsync<string>(id));
        Assert.Equal(BytesServer.Content(1_000_000), File.ReadAllBytes(file));
        Assert.Equal(JobStatus.Completed, manager.GetDownloadStatus(request.GetRequestKey()));
        Assert.True(manager.IsDownloadCompleted(id));
        Assert.Equal(Path.GetFullPath(file), manager.GetDownloadResult(request.GetRequestKey()));
        // The pause lets the asynchronous completion and progress handlers run before their
        // results are checked.
        await Task.Delay(100);
        Assert.Equal(new[] { id }, completed);
        Assert.Contains(progress, p => p > 0 && p < 1);

        // While processing is paused, new jobs stay queued and can be cancelled by id or by
        // request key. An unknown key returns false.
        jobManager.PauseJobProcessing();
        var byId = manager.Enqueue(new FileDownloadRequest(Url(10), Path.Combine(_dir, "a.bin")));
        var byKey = new FileDownloadRequest(Url(10), Path.Combine(_dir, "b.bin"));
        var byKeyId = manager.Enqueue(byKey);
        Assert.True(manager.CancelDownload(byId));
        Assert.True(manager.CancelDownload(byKey.GetRequestKey()));
        Assert.Equal(JobStatus.Cancelled, manager.GetDownloadStatus(byId));
        Assert.Equal(JobStatus.Cancelled, manager.GetDownloadStatus(byKey.GetRequestKey()));
        Assert.False(manager.CancelDownload("never enqueued"));

        jobManager.ResumeJobProcessing();
        var again = manager.Enqueue(byKey);
        // A cancelled request that is queued again becomes a new job with a new id.
        Assert.NotEqual(byKeyId, again);
        await manager.WaitAsync(again);
        Assert.Equal(BytesServer.Content(10), File.ReadAllBytes(byKey.SaveLocation));
    }

    [Fact]
    public async Task CacheServesFreshCopiesAndJudgesAgeByTheAskingManager()
    {
        var cacheDir = Path.Combine(_dir, "cache");
        var cache = new CacheManager(cacheDir, TimeSpan.FromMinutes(5));
        var key = cache.GenerateCacheKey(Url(2048));
        Assert.Null(await cache.GetCachedFilePathAsync(key));

        using var client = new HttpFileDownloadClient(new HttpClient());
        var handler = new FileDownloadHandler(client);
        await handler.HandleRequestAsync(new FileDownloadRequest(Url(2048), Path.Combine(_dir, "first.bin"), cache));
        var cached = await cache.GetCachedFilePathAsync(key);
        Assert.Equal(BytesServer.Content(2048), File.ReadAllBytes(cached!));

        // With the server gone, the second request can only succeed from the cache.
        _server.Dispose();
        var second = await handler.HandleRequestAsync(new FileDownloadRequest(Url(2048), Path.Combine(_dir, "second.bin"), cache));
        Assert.Equal(BytesServer.Content(2048), File.ReadAllBytes(second));

        await Task.Delay(20);
        // A second manager on the same folder with a 1 ms lifetime sees the 20 ms old entry as
        // expired, so age is judged by the manager doing the lookup.
        Assert.Null(await new CacheManager(cacheDir, TimeSpan.FromMilliseconds(1)).GetCachedFilePathAsync(key));
        await cache.ClearCacheAsync();
        Assert.Null(await cache.GetCachedFilePathAsync(key));
    }

    [Fact]
    public void DestinationsNameFilesByHashOrByName()
    {
        var url = "http://host/files/archive.zip?x=1";
        // The automatic name is the SHA-256 hash of the whole URL, query included, plus the
        // extension of the URL path.
        Assert.Equal(Path.Combine("/d", Utils.GenerateSHA256Hash(url) + ".zip"), DownloadDestination.AutoNaming("/d").ResolveFilePath(url));
        Assert.Equal(Path.Combine("/d", "n.bin"), DownloadDestination.AutoNaming("/d", u => "n.bin").ResolveFilePath(url));
        Assert.Equal(Path.Combine("/d", "f.txt"), DownloadDestination.Named("/d/f.txt").ResolveFilePath());
        // A name with no folder, or an empty generated or given name, cannot be resolved and
        // throws.
        Assert.Throws<InvalidOperationException>(() => DownloadDestination.Named("report.pdf").ResolveFilePath());
        Assert.Throws<InvalidOperationException>(() => DownloadDestination.AutoNaming("/d", u => "").ResolveFilePath(url));
        Assert.Throws<InvalidOperationException>(() => DownloadDestination.Named("/d", "").ResolveFilePath());
    }

    [Fact]
    public async Task ErrorsSurfaceAsDownloadExceptions()
    {
        using var client = new HttpFileDownloadClient(new HttpClient());
        // The server is built and disposed only to get a port that nothing listens on.
        var closedPort = new BytesServer(0);
        closedPort.Dispose();
        var unreachable = client.MakeDownload($"http://127.0.0.1:{closedPort.Port}/bytes/10", Path.Combine(_dir, "x.bin"), new Options { SegmentCount = 1, MaxTryAgainOnFailover = 1 });
        var error = await Assert.ThrowsAsync<DownloadRequestException>(() => unreachable.StartAsync());
        // Connection failures come back as DownloadRequestException wrapping the
        // HttpRequestException.
        Assert.IsType<HttpRequestException>(error.InnerException);
        var started = client.MakeDownload($"http://127.0.0.1:{closedPort.Port}/bytes/10", Path.Combine(_dir, "z.bin"), new Options { SegmentCount = 1, MaxTryAgainOnFailover = 1 });
        // Start returns at once, so the failure is observed through Task.
        started.Start();
        await Assert.ThrowsAsync<DownloadRequestException>(() => started.Task!);

        var blocker = Path.Combine(_dir, "file-not-folder");
        File.WriteAllText(blocker, "");
        // A destination whose parent is a file fails when the download is created, before any
        // transfer.
        Assert.ThrowsAny<IOException>(() => client.MakeDownload(Url(10), Path.Combine(blocker, "x.bin")));

        using var jobManager = new JobManager(new JobManagerConfig { MaxRetryAttempts = 0 });
        var manager = new DownloadManager(jobManager);
        // A whitespace request key is rejected when the request is enqueued.
        Assert.Throws<DownloadRequestException>(() => manager.Enqueue(new BlankKeyRequest()));
        var id = manager.Enqueue(new FileDownloadRequest(Url(10), Path.Combine(_dir, "y.bin")));
        // No handler factory is registered, and with zero retries the job fails for good with
        // DownloadConfigurationException.
        await Assert.ThrowsAsync<DownloadConfigurationException>(() => manager.WaitAsync(id));
        Assert.Equal(JobStatus.Failed, manager.GetDownloadStatus(id));
    }

    private sealed class BlankKeyRequest : DownloadRequest
    {
        public override string GetRequestKey() => " ";
    }
}
