/*
 * Runs a console test harness over the download library, printing each outcome rather than
 * asserting it. It fetches byte payloads from an HTTP test server through HttpFileDownloadClient
 * directly, and through DownloadManager on top of a JobManager. The tests cover single, segmented
 * and resumed downloads, error and cancellation cases, caching, concurrency, throttling, the
 * ".dlmeta" sidecar file, disposal and a stress run. Every test writes under one temporary
 * directory held in a static field, and all build their URLs from one server base read from the
 * environment. RunAllTests awaits the tests one after another in a fixed order and then deletes
 * that directory recursively.
 */
using Elrenex.Core.Download;
using Elrenex.Core.Download.Request;
using Elrenex.Core.Download.RequestHandler;
using Elrenex.Core.Download.Exceptions;
using Elrenex.Core.Download.Caching;
using Elrenex.Core.Jobs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Elrenex.Core.Download
{
    /// <summary>
    /// Every member is static, so the harness is used without an instance and shares no mutable
    /// state between tests, only the read-only paths and URLs below.
    /// </summary>
    public class TestDownload
    {
        /// <summary>
        /// Every test calls Directory.CreateDirectory on this path, which does nothing if it
        /// already exists, so any single test can be run on its own. RunAllTests deletes the path
        /// recursively at the end.
        /// </summary>
        private static readonly string TestDirectory = Path.Combine(Path.GetTempPath(), "ElrenexDownloadTests");
        /// <summary>
        /// Base of the test URLs; the environment variable DOWNLOAD_TEST_SERVER points it at another
        /// server, such as the loopback stand-in.
        /// </summary>
        private static readonly string TestServer = Environment.GetEnvironmentVariable("DOWNLOAD_TEST_SERVER") ?? "https://httpbin.org";
        /// <summary>
        /// The base is joined by plain concatenation with nothing trimmed, so a
        /// DOWNLOAD_TEST_SERVER value ending in "/" produces a double slash. Static readonly
        /// initializers run once per process, so the variable is read only at first use of the
        /// class.
        /// </summary>
        private static readonly string TestUrl = TestServer + "/bytes/1024"; // 1KB test file
        /// <summary>
        /// 1048576 is 1024 × 1024. The tests that need a transfer still in flight use this URL:
        /// progress, segments, resume, timeout, cancellation and throttling.
        /// </summary>
        private static readonly string LargeTestUrl = TestServer + "/bytes/1048576"; // 1MB test file

        /// <summary>
        /// Two downloads, each on its own HttpClient and download client. There is no catch, so any
        /// exception leaves the method after the finally block has deleted both files.
        /// </summary>
        public static async Task TestBasicDownloadClient()
        {
            Console.WriteLine("Starting basic HttpFileDownloadClient tests...");
            
            string testFile = Path.Combine(TestDirectory, "basic_test.bin");
            Directory.CreateDirectory(TestDirectory);

            // A `using var` declaration disposes at the end of its enclosing block, here the
            // method body, so the clients live until the method returns.
            using var httpClient = new HttpClient();
            using var downloadClient = new HttpFileDownloadClient(httpClient);

            try
            {
                // Test 1: Basic file download
                Console.WriteLine("Test 1: Simple file download");
                // The operation is created first and started separately, so the timing below
                // covers only StartAsync and not MakeDownload.
                var operation = downloadClient.MakeDownload(TestUrl, testFile);
                var startTime = DateTime.Now;
                
                await operation.StartAsync();
                var elapsed = DateTime.Now - startTime;
                
                Console.WriteLine($"Download completed in {elapsed.TotalMilliseconds}ms");
                Console.WriteLine($"File exists: {File.Exists(testFile)}");
                // FileInfo.Length throws FileNotFoundException when the file is missing, so a
                // download that wrote nothing ends this test with an exception instead of printing
                // a size.
                Console.WriteLine($"File size: {new FileInfo(testFile).Length} bytes");

                // Test 2: Download with progress tracking
                Console.WriteLine("Test 2: Download with progress tracking");
                string progressFile = Path.Combine(TestDirectory, "progress_test.bin");
                var progressUpdates = new List<float>();
                
                // These `using var` declarations are scoped to the try block, so they are disposed
                // when it ends, before the finally block runs.
                using var progressHttpClient = new HttpClient();
                using var progressDownloadClient = new HttpFileDownloadClient(progressHttpClient);
                
                // Only these two properties are set. Every other option keeps whatever default
                // Options gives it.
                var progressOptions = new Options
                {
                    SegmentCount = 4,
                    BufferBlockSize = 1024
                };
                
                var progressOperation = progressDownloadClient.MakeDownload(LargeTestUrl, progressFile, progressOptions);
                // The handler is attached before StartAsync so that the earliest progress reports
                // are not missed.
                progressOperation.DownloadProgressChanged += (progress) =>
                {
                    progressUpdates.Add(progress);
                    // Progress is treated as a fraction and scaled by 100, so a report of 0.25
                    // prints "25.0%".
                    Console.WriteLine($"Progress update: {progress * 100:F1}%");
                };
                
                Console.WriteLine("Starting download with progress tracking...");
                await progressOperation.StartAsync();
                
                // Allow time for final progress updates to be processed
                await Task.Delay(100);
                
                Console.WriteLine($"Progress updates received: {progressUpdates.Count}");
                // LastOrDefault on an empty list returns 0f, so if no update arrived this prints
                // "0.0%" instead of throwing.
                Console.WriteLine($"Final progress: {progressUpdates.LastOrDefault() * 100:F1}%");
            }
            finally
            {
                // Cleanup
                if (File.Exists(testFile)) File.Delete(testFile);
                // The path is rebuilt here because progressFile is declared inside the try block
                // and is not in scope in finally.
                if (File.Exists(Path.Combine(TestDirectory, "progress_test.bin"))) 
                    File.Delete(Path.Combine(TestDirectory, "progress_test.bin"));
            }
        }

        /// <summary>
        /// The first part downloads the 1 MB payload in segments. The second starts the same
        /// download, cancels it partway, and runs it again on the same path. Exceptions other than
        /// the expected cancellation leave the method after cleanup.
        /// </summary>
        public static async Task TestMultiSegmentDownload()
        {
            Console.WriteLine("Starting multi-segment download tests...");
            
            string testFile = Path.Combine(TestDirectory, "multisegment_test.bin");
            Directory.CreateDirectory(TestDirectory);

            using var httpClient = new HttpClient();
            using var downloadClient = new HttpFileDownloadClient(httpClient);

            try
            {
                // Test 1: Multi-segment download
                Console.WriteLine("Test 1: Multi-segment download");
                // This one Options instance is reused by all three operations in the method, so
                // the resume runs use the same segment count, resume flag and retry setting as the
                // first download.
                var options = new Options
                {
                    SegmentCount = 4,
                    BufferBlockSize = 4096,
                    EnableResume = true,
                    MaxTryAgainOnFailover = 3
                };

                var operation = downloadClient.MakeDownload(LargeTestUrl, testFile, options);
                var segmentProgress = new Dictionary<int, float>();
                
                // The callback gets a segment index and a fraction. Assigning through the indexer
                // overwrites earlier entries, so the dictionary keeps only the latest value for
                // each index.
                operation.SegmentDownloadProgressChanged += (segmentIndex, progress) =>
                {
                    segmentProgress[segmentIndex] = progress;
                    Console.WriteLine($"Segment {segmentIndex} progress: {progress * 100:F1}%");
                };

                var startTime = DateTime.Now;
                await operation.StartAsync();
                var elapsed = DateTime.Now - startTime;

                Console.WriteLine($"Multi-segment download completed in {elapsed.TotalMilliseconds}ms");
                Console.WriteLine($"File size: {new FileInfo(testFile).Length} bytes");
                // Count is the number of distinct segment indices that reported at least once.
                // Four segments reporting many times each give 4, whether or not each segment
                // reached 1.0.
                Console.WriteLine($"Segments completed: {segmentProgress.Count}");

                // Test 2: Resume functionality
                Console.WriteLine("Test 2: Resume functionality");
                string resumeFile = Path.Combine(TestDirectory, "resume_test.bin");
                
                // Start download and cancel partway
                using var resumeHttpClient = new HttpClient();
                using var resumeDownloadClient = new HttpFileDownloadClient(resumeHttpClient);
                
                // A second client writes to its own file, so this run shares no client or path
                // with the download above.
                var resumeOperation = resumeDownloadClient.MakeDownload(LargeTestUrl, resumeFile, options);
                var cts = new CancellationTokenSource();
                
                // StartAsync is not awaited, so the transfer runs while the delay below elapses
                // and the token is cancelled mid-transfer.
                var downloadTask = resumeOperation.StartAsync(cts.Token);
                await Task.Delay(500); // Let it download partially
                cts.Cancel();
                
                // TaskCanceledException derives from OperationCanceledException, so this catch
                // takes both. If the download finished within 500 ms, the await returns normally
                // and nothing is printed.
                try
                {
                    await downloadTask;
                }
                catch (OperationCanceledException)
                {
                    Console.WriteLine("Download cancelled as expected");
                }

                // Check partial file
                var partialSize = File.Exists(resumeFile) ? new FileInfo(resumeFile).Length : 0;
                // partialSize is 0 when no file exists yet, for example when cancellation came
                // before any bytes were written.
                Console.WriteLine($"Partial file size: {partialSize} bytes");

                // Resume download
                using var resumeHttpClient2 = new HttpClient();
                using var resumeDownloadClient2 = new HttpFileDownloadClient(resumeHttpClient2);
                
                // A fresh client over the same path and the same options, including EnableResume,
                // so this run starts with whatever the cancelled run left on disk.
                var resumeOperation2 = resumeDownloadClient2.MakeDownload(LargeTestUrl, resumeFile, options);
                await resumeOperation2.StartAsync();

                var finalSize = new FileInfo(resumeFile).Length;
                Console.WriteLine($"Final file size after resume: {finalSize} bytes");
            }
            finally
            {
                // Cleanup
                if (File.Exists(testFile)) File.Delete(testFile);
                // The path is rebuilt because resumeFile is declared inside the try block and is
                // not visible here.
                if (File.Exists(Path.Combine(TestDirectory, "resume_test.bin"))) 
                    File.Delete(Path.Combine(TestDirectory, "resume_test.bin"));
            }
        }

        /// <summary>
        /// Runs one queued download through DownloadManager with event handlers attached, then
        /// prints the captured events, whether the file exists, and the manager's statistics.
        /// </summary>
        public static async Task TestDownloadManager()
        {
            Console.WriteLine("Starting DownloadManager tests...");
            
            string testFile = Path.Combine(TestDirectory, "manager_test.bin");
            Directory.CreateDirectory(TestDirectory);

            using var jobManager = new JobManager();
            // The DownloadManager has no using, while the JobManager it is given is disposed when
            // the method returns.
            var downloadManager = new DownloadManager(jobManager);

            try
            {
                // Test 1: Register handler and enqueue request
                Console.WriteLine("Test 1: Register handler and enqueue request");
                using var httpClient = new HttpClient();
                using var downloadClient = new HttpFileDownloadClient(httpClient);
                // One handler wraps the download client, and the factory below returns that same
                // instance on every call, so every job of this request type shares one handler and
                // one client.
                var handler = new FileDownloadHandler(downloadClient);
                
                // The type arguments tie FileDownloadRequest to the handler and name string as its
                // result type.
                downloadManager.RegisterRequestHandlerFactory<FileDownloadRequest, string>(() => handler);
                
                // The request carries the URL and save path only. No cache manager is passed,
                // unlike the request in TestCustomRequestTypes.
                var request = new FileDownloadRequest(TestUrl, testFile);

                // Test 2: Monitor download events
                Console.WriteLine("Test 2: Monitor download events");
                var events = new List<string>();
                
                downloadManager.DownloadStarted += (jobId) => events.Add($"Download {jobId} started");
                downloadManager.DownloadProgressChanged += (jobId, progress) => 
                    events.Add($"Download {jobId} progress: {progress * 100:F1}%");
                downloadManager.DownloadCompleted += (jobId, success, message) => 
                    events.Add($"Download {jobId} completed: {success}, {message}");
                downloadManager.DownloadFailed += (jobId, jobName, error) => 
                    events.Add($"Download {jobId} failed: {error}");

                // The handlers are attached before Enqueue, so the job manager cannot start the job
                // and raise its first events before they are in place.
                var jobId = downloadManager.Enqueue(request);
                Console.WriteLine($"Request enqueued with job ID: {jobId}");

                // The events list is read only after this wait, so it holds every event raised
                // while the queued job ran.
                await downloadManager.WaitForAllDownloadsToComplete();
                
                Console.WriteLine($"Events captured: {events.Count}");
                foreach (var evt in events)
                {
                    Console.WriteLine($"  {evt}");
                }

                Console.WriteLine($"File downloaded: {File.Exists(testFile)}");
                // String interpolation calls Statistics.ToString(), so the printed text is
                // whatever that type returns.
                Console.WriteLine($"Statistics: {downloadManager.Statistics}");
            }
            finally
            {
                // Cleanup
                if (File.Exists(testFile)) File.Delete(testFile);
            }
        }

        /// <summary>
        /// Four error scenarios share one download client. The outer catch turns any unexpected
        /// exception into a console line, so this method never throws to RunAllTests.
        /// </summary>
        public static async Task TestErrorHandling()
        {
            Console.WriteLine("Starting error handling tests...");
            
            Directory.CreateDirectory(TestDirectory);

            using var httpClient = new HttpClient();
            using var downloadClient = new HttpFileDownloadClient(httpClient);

            try
            {
                // Test 1: Invalid URL
                Console.WriteLine("Test 1: Invalid URL");
                string invalidFile = Path.Combine(TestDirectory, "invalid_test.bin");
                
                try
                {
                    // Use a URL that will fail quickly - non-existent domain
                    var invalidOptions = new Options
                    {
                        Timeout = TimeSpan.FromSeconds(5) // Short timeout for faster failure
                    };
                    // The host name is meant not to resolve. The 5-second Timeout bounds the wait
                    // if resolution or connection hangs instead of failing fast.
                    var operation = downloadClient.MakeDownload("https://this-domain-definitely-does-not-exist-12345.com/nonexistent-file.bin", invalidFile, invalidOptions);
                    await operation.StartAsync();
                    Console.WriteLine("ERROR: Should have thrown exception for invalid URL");
                }
                catch (DownloadRequestException ex)
                {
                    Console.WriteLine($"Expected DownloadRequestException caught: {ex.Message}");
                    Console.WriteLine("Invalid URL test passed - exception thrown as expected");
                }
                catch (DownloadNetworkException ex)
                {
                    // C# rejects a catch clause whose type an earlier clause already catches, so
                    // DownloadNetworkException cannot derive from DownloadRequestException. These
                    // are two separate branches.
                    Console.WriteLine($"Expected DownloadNetworkException caught: {ex.Message}");
                    Console.WriteLine($"URL: {ex.Url}");
                }
                catch (Exception ex)
                {
                    // Any other exception type lands here and is reported as unexpected without
                    // stopping the remaining tests.
                    Console.WriteLine($"Unexpected exception type: {ex.GetType().Name}");
                    Console.WriteLine($"Exception message: {ex.Message}");
                    Console.WriteLine($"This should be a DownloadRequestException or DownloadNetworkException for invalid URL");
                }

                // Test 2: Invalid destination path
                Console.WriteLine("Test 2: Invalid destination path");
                try
                {
                    // The path is rooted, so on Windows it resolves against the current drive
                    // root. Only DownloadRequestException is caught here; any other type jumps to
                    // the outer catch and skips Tests 3 and 4.
                    var operation = downloadClient.MakeDownload(TestUrl, "/invalid/path/that/does/not/exist/file.bin");
                    await operation.StartAsync();
                    Console.WriteLine("ERROR: Should have thrown exception for invalid path");
                }
                catch (DownloadRequestException ex)
                {
                    Console.WriteLine($"Expected exception caught: {ex.Message}");
                }

                // Test 3: Network timeout
                Console.WriteLine("Test 3: Network timeout");
                string timeoutFile = Path.Combine(TestDirectory, "timeout_test.bin");
                // The 1000 ms limit is set against the 1 MB payload. The catches below accept
                // several exception types as a timeout outcome.
                var timeoutOptions = new Options
                {
                    Timeout = TimeSpan.FromMilliseconds(1000)
                };
                
                try
                {
                    Console.WriteLine("Creating download operation with timeout...");
                    var operation = downloadClient.MakeDownload(LargeTestUrl, timeoutFile, timeoutOptions);
                    Console.WriteLine("Starting download with timeout...");
                    await operation.StartAsync();
                    Console.WriteLine("ERROR: Should have timed out");
                }
                catch (DownloadNetworkException ex)
                {
                    Console.WriteLine($"Expected timeout exception: {ex.Message}");
                }
                catch (TaskCanceledException ex)
                {
                    // Listed after DownloadNetworkException, so this catch only sees a
                    // TaskCanceledException that was not already caught as the library type.
                    Console.WriteLine($"Expected TaskCanceledException (timeout): {ex.Message}");
                }
                catch (DownloadRequestException ex) when (ex.Message.Contains("timeout") || ex.Message.Contains("canceled"))
                {
                    // string.Contains(string) is ordinal and case-sensitive, so a message with
                    // "Timeout" or "Canceled" fails the filter and falls to the general catch
                    // below.
                    Console.WriteLine($"Expected timeout-related DownloadRequestException: {ex.Message}");
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"Unexpected exception type: {ex.GetType().Name}: {ex.Message}");
                }

                // Test 4: Download cancellation
                Console.WriteLine("Test 4: Download cancellation");
                string cancelFile = Path.Combine(TestDirectory, "cancel_test.bin");
                var cts = new CancellationTokenSource();
                
                var cancelOperation = downloadClient.MakeDownload(LargeTestUrl, cancelFile);
                // No options are passed, and this client is the one used by the earlier tests in
                // this method.
                var downloadTask = cancelOperation.StartAsync(cts.Token);
                
                await Task.Delay(200); // Let it start
                cts.Cancel();
                
                try
                {
                    await downloadTask;
                    // Reached only if the download completed within the 200 ms before
                    // cancellation.
                    Console.WriteLine("ERROR: Should have been cancelled");
                }
                catch (OperationCanceledException)
                {
                    Console.WriteLine("Download cancelled as expected");
                }
            }
            catch (Exception ex)
            {
                // Catches anything that escaped the inner handlers, including an unexpected
                // exception type from Test 2.
                Console.WriteLine($"Unexpected error in error handling tests: {ex.Message}");
            }
        }

        /// <summary>
        /// Walks one key through a CacheManager: a miss, a save, a hit, an expiry check through a
        /// second manager on the same directory, and a clear. The finally block removes the
        /// download and the whole cache directory.
        /// </summary>
        public static async Task TestCacheFunctionality()
        {
            Console.WriteLine("Starting cache functionality tests...");
            
            string cacheDir = Path.Combine(TestDirectory, "cache");
            string testFile = Path.Combine(TestDirectory, "cache_test.bin");
            // CreateDirectory also creates every missing parent, so this brings TestDirectory into
            // being as well.
            Directory.CreateDirectory(cacheDir);

            try
            {
                // Test 1: Cache manager basic functionality
                Console.WriteLine("Test 1: Cache manager basic functionality");
                var cacheManager = new CacheManager(cacheDir, TimeSpan.FromMinutes(5));
                
                // This one key is used for every lookup, save and clear below, and for the second
                // manager.
                string cacheKey = cacheManager.GenerateCacheKey(TestUrl);
                Console.WriteLine($"Generated cache key: {cacheKey}");

                // Test 2: Cache miss
                Console.WriteLine("Test 2: Cache miss");
                // The finally block deletes the cache directory, so on a normal run it starts
                // empty and this lookup is the miss case.
                var cachedPath = await cacheManager.GetCachedFilePathAsync(cacheKey);
                Console.WriteLine($"Cached file path: {cachedPath} (should be null)");

                // Test 3: Save to cache
                Console.WriteLine("Test 3: Save to cache");
                using var httpClient = new HttpClient();
                using var downloadClient = new HttpFileDownloadClient(httpClient);
                
                // MakeDownload and StartAsync are chained because the operation is not needed
                // afterwards. The file must be on disk before SaveToCacheAsync is called with its
                // path.
                await downloadClient.MakeDownload(TestUrl, testFile).StartAsync();
                await cacheManager.SaveToCacheAsync(cacheKey, testFile);
                Console.WriteLine("File saved to cache");

                // Test 4: Cache hit
                Console.WriteLine("Test 4: Cache hit");
                cachedPath = await cacheManager.GetCachedFilePathAsync(cacheKey);
                Console.WriteLine($"Cached file path: {cachedPath} (should not be null)");
                // File.Exists returns false rather than throwing when given null, so a miss prints
                // "False" here.
                Console.WriteLine($"Cached file exists: {File.Exists(cachedPath)}");

                // Test 5: Cache expiration
                Console.WriteLine("Test 5: Cache expiration");
                // The second manager points at the same directory with a 1 ms lifetime. The entry
                // saved above is at least 100 ms old by the lookup, so this checks expiry against
                // that lifetime.
                var expiredCacheManager = new CacheManager(cacheDir, TimeSpan.FromMilliseconds(1)); // Very short expiration
                await Task.Delay(100); // Wait for expiration
                
                var expiredPath = await expiredCacheManager.GetCachedFilePathAsync(cacheKey);
                Console.WriteLine($"Expired cache path: {expiredPath} (should be null)");

                // Test 6: Clear cache
                Console.WriteLine("Test 6: Clear cache");
                // The clear goes through the first manager, whose 5-minute lifetime would
                // otherwise still find the entry, so a null result here reflects the clear.
                await cacheManager.ClearCacheAsync();
                var clearedPath = await cacheManager.GetCachedFilePathAsync(cacheKey);
                Console.WriteLine($"Cleared cache path: {clearedPath} (should be null)");
            }
            finally
            {
                // Cleanup
                if (File.Exists(testFile)) File.Delete(testFile);
                // recursive: true removes the directory together with any cached files still in
                // it.
                if (Directory.Exists(cacheDir)) Directory.Delete(cacheDir, recursive: true);
            }
        }

        /// <summary>
        /// Test 1 starts five direct downloads in parallel with their own clients. Test 2 enqueues
        /// two identical requests with a duplication policy. Every exception is caught and printed.
        /// </summary>
        public static async Task TestConcurrentDownloads()
        {
            Console.WriteLine("Starting concurrent downloads tests...");
            
            Directory.CreateDirectory(TestDirectory);

            // The job manager allows one concurrent job and two retries. It is used only by Test
            // 2; Test 1 bypasses it.
            using var jobManager = new JobManager(new JobManagerConfig { MaxConcurrentJobs = 1, MaxRetryAttempts = 2 });
            var downloadManager = new DownloadManager(jobManager);

            try
            {
                // Test 1: Multiple concurrent downloads using direct HttpFileDownloadClient
                Console.WriteLine("Test 1: Multiple concurrent downloads using direct HttpFileDownloadClient");
                var downloads = new List<Task>();
                var startTime = DateTime.Now;

                for (int i = 0; i < 5; i++)
                {
                    // A C# for-loop variable is shared by all iterations, so a lambda capturing i
                    // could see 5 by the time it ran. Copying to downloadIndex gives each task its
                    // own value from 0 to 4.
                    int downloadIndex = i;
                    string testFile = Path.Combine(TestDirectory, $"concurrent_test_{downloadIndex}.bin");
                    
                    // Create a new HTTP client for each download to avoid conflicts
                    var httpClient = new HttpClient();
                    var downloadClient = new HttpFileDownloadClient(httpClient);
                    // Task.Run starts each download on the thread pool at once, so the five
                    // transfers overlap instead of running one after another.
                    var downloadTask = Task.Run(async () =>
                    {
                        try
                        {
                            var operation = downloadClient.MakeDownload(TestUrl, testFile);
                            await operation.StartAsync();
                            Console.WriteLine($"Download {downloadIndex} completed successfully");
                        }
                        catch (Exception ex)
                        {
                            // Each task catches its own exception, so Task.WhenAll below never
                            // faults because of a download; failures show up only as console lines
                            // and missing files.
                            Console.WriteLine($"Download {downloadIndex} failed: {ex.Message}");
                        }
                        finally
                        {
                            // Each download client is disposed inside its own task, after its
                            // download ends either way.
                            downloadClient.Dispose();
                        }
                    });
                    
                    downloads.Add(downloadTask);
                    Console.WriteLine($"Started download {downloadIndex}");
                }

                Console.WriteLine("Waiting for all downloads to complete...");
                // Waits for all five tasks. Their bodies catch everything, so this completes even
                // when some downloads failed.
                await Task.WhenAll(downloads);
                var elapsed = DateTime.Now - startTime;

                Console.WriteLine($"All {downloads.Count} downloads completed in {elapsed.TotalMilliseconds}ms");

                // Wait a bit more for file system to settle
                await Task.Delay(100);

                // Verify files exist
                int successfulFiles = 0;
                for (int i = 0; i < 5; i++)
                {
                    string testFile = Path.Combine(TestDirectory, $"concurrent_test_{i}.bin");
                    if (File.Exists(testFile))
                    {
                        successfulFiles++;
                        var fileSize = new FileInfo(testFile).Length;
                        Console.WriteLine($"File {i} exists: {fileSize} bytes");
                        // Each file is deleted once verified, so no concurrent_test file outlives
                        // this loop.
                        File.Delete(testFile);
                    }
                    else
                    {
                        Console.WriteLine($"File {i} missing: {testFile}");
                    }
                }
                Console.WriteLine($"Files downloaded: {successfulFiles}/{downloads.Count}");

                // Test 2: Duplication policies
                Console.WriteLine("Test 2: Duplication policies");
                string duplicateFile = Path.Combine(TestDirectory, "duplicate_test.bin");
                
                var request1 = new FileDownloadRequest(TestUrl, duplicateFile);
                // Both requests use the same URL and the same save path, so they describe the same
                // download.
                var request2 = new FileDownloadRequest(TestUrl, duplicateFile);
                
                // The printed text expects RejectIfInProgressOrQueued to make the second Enqueue
                // return the first job's ID instead of queuing a second job.
                var jobId1 = downloadManager.Enqueue(request1, DuplicationEnqueuePolicy.RejectIfInProgressOrQueued);
                var jobId2 = downloadManager.Enqueue(request2, DuplicationEnqueuePolicy.RejectIfInProgressOrQueued);
                
                Console.WriteLine($"First job ID: {jobId1}");
                Console.WriteLine($"Second job ID: {jobId2} (should be same as first)");
                
                // Waits for the queued work before the shared file is deleted.
                await downloadManager.WaitForAllDownloadsToComplete();
                if (File.Exists(duplicateFile)) File.Delete(duplicateFile);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error in concurrent downloads test: {ex.Message}");
            }
        }

        /// <summary>
        /// Downloads the 1 MB payload under a byte-rate cap and compares the measured rate with the
        /// cap. Exceptions leave the method after the file is deleted.
        /// </summary>
        public static async Task TestBandwidthThrottling()
        {
            Console.WriteLine("Starting bandwidth throttling tests...");
            
            string testFile = Path.Combine(TestDirectory, "throttle_test.bin");
            Directory.CreateDirectory(TestDirectory);

            using var httpClient = new HttpClient();
            using var downloadClient = new HttpFileDownloadClient(httpClient);

            try
            {
                // Test 1: Download with bandwidth limit
                Console.WriteLine("Test 1: Download with bandwidth limit");
                // At 10240 bytes/s, 1048576 bytes take at least 1048576 / 10240 = 102.4 seconds,
                // so this test alone runs for well over a minute and a half.
                var throttledOptions = new Options
                {
                    MaximumBytesPerSecond = 10240, // 10KB/s limit
                    BufferBlockSize = 256, // Smaller blocks for finer throttling
                    SegmentCount = 1 // Single segment for more accurate throttling
                };

                Console.WriteLine($"Bandwidth limit: {throttledOptions.MaximumBytesPerSecond} bytes/s");
                Console.WriteLine($"Buffer size: {throttledOptions.BufferBlockSize} bytes");

                var operation = downloadClient.MakeDownload(LargeTestUrl, testFile, throttledOptions);
                var startTime = DateTime.Now;
                
                await operation.StartAsync();
                var elapsed = DateTime.Now - startTime;

                var totalSeconds = elapsed.TotalSeconds;
                var fileSize = new FileInfo(testFile).Length;
                // fileSize is a long and totalSeconds a double, so the division is floating point.
                // A zero duration would give Infinity rather than throw.
                var actualSpeed = fileSize / totalSeconds;

                Console.WriteLine($"Download completed in {totalSeconds:F2} seconds");
                Console.WriteLine($"File size: {fileSize} bytes");
                Console.WriteLine($"Actual speed: {actualSpeed:F0} bytes/s");
                Console.WriteLine($"Expected speed limit: {throttledOptions.MaximumBytesPerSecond} bytes/s");
                // The check allows 10% over the cap: 10240 × 1.1 = 11264 bytes/s. For example,
                // 1048576 bytes in 100 s is about 10486 bytes/s, which passes.
                Console.WriteLine($"Speed limit respected: {actualSpeed <= throttledOptions.MaximumBytesPerSecond * 1.1}"); // 10% tolerance
            }
            finally
            {
                // Cleanup
                if (File.Exists(testFile)) File.Delete(testFile);
            }
        }

        /// <summary>
        /// Starts a resumable download, cancels it after two seconds, looks for the sidecar file,
        /// then runs the download again and checks that the sidecar is gone afterwards.
        /// </summary>
        public static async Task TestMetadataPersistence()
        {
            Console.WriteLine("Starting metadata persistence tests...");
            
            string testFile = Path.Combine(TestDirectory, "metadata_test.bin");
            // The sidecar path is the target path with ".dlmeta" appended. The finally block
            // deletes it along with the target.
            string metadataFile = testFile + ".dlmeta";
            Directory.CreateDirectory(TestDirectory);

            using var httpClient = new HttpClient();
            using var downloadClient = new HttpFileDownloadClient(httpClient);

            try
            {
                // Test 1: Create metadata
                Console.WriteLine("Test 1: Create metadata");
                var options = new Options
                {
                    SegmentCount = 3,
                    EnableResume = true,
                    Timeout = TimeSpan.FromSeconds(30) // Reasonable timeout for testing
                };

                Console.WriteLine("Creating download operation for metadata test...");
                // Declared outside the try so it stays usable after MakeDownload succeeds inside
                // it.
                Operation operation;
                try
                {
                    operation = downloadClient.MakeDownload(TestUrl, testFile, options);
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"Failed to create download operation: {ex.Message}");
                    // This return is inside the outer try, so the finally block below still runs
                    // its cleanup.
                    return;
                }
                var cts = new CancellationTokenSource();
                
                var downloadTask = operation.StartAsync(cts.Token);
                // The small TestUrl payload may finish within these two seconds. In that case the
                // await below returns normally, and the else branch reports the finished file
                // instead.
                await Task.Delay(2000); // Allow metadata to be saved
                Console.WriteLine("Cancelling download to preserve metadata...");
                cts.Cancel();
                
                try
                {
                    await downloadTask;
                }
                catch (OperationCanceledException)
                {
                    Console.WriteLine("Download cancelled as expected");
                }

                // Check if metadata file exists
                Console.WriteLine($"Metadata file exists: {File.Exists(metadataFile)}");
                Console.WriteLine($"Metadata file path: {metadataFile}");

                // Text is printed only if the sidecar is still present after the cancellation.
                if (File.Exists(metadataFile))
                {
                    var metadataContent = File.ReadAllText(metadataFile);
                    Console.WriteLine($"Metadata content: {metadataContent}");
                }
                else
                {
                    Console.WriteLine("Metadata file not found - checking if download completed too quickly");
                    Console.WriteLine($"Test file exists: {File.Exists(testFile)}");
                    if (File.Exists(testFile))
                    {
                        var fileSize = new FileInfo(testFile).Length;
                        Console.WriteLine($"Test file size: {fileSize} bytes");
                    }
                }

                // Test 2: Resume with existing metadata
                Console.WriteLine("Test 2: Resume with existing metadata");

                Console.WriteLine("Creating resume download operation...");
                try
                {
                    // A new operation on the same client, path and options, so this run can use
                    // any sidecar left by the cancelled run.
                    var resumeOperation = downloadClient.MakeDownload(TestUrl, testFile, options);
                    await resumeOperation.StartAsync();
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"Failed to create resume download operation: {ex.Message}");
                    return;
                }

                // FileInfo.Length throws if the resumed download left no file. That exception
                // leaves the method after the finally block runs.
                var finalSize = new FileInfo(testFile).Length;
                Console.WriteLine($"Final file size: {finalSize} bytes");
                Console.WriteLine($"Metadata file after completion: {File.Exists(metadataFile)} (should be deleted)");
            }
            finally
            {
                // Cleanup
                if (File.Exists(testFile)) File.Delete(testFile);
                if (File.Exists(metadataFile)) File.Delete(metadataFile);
            }
        }

        /// <summary>
        /// Disposes a download client while its download is starting, then enqueues a job and
        /// disposes the job manager without waiting for it. There is no try/finally, so an
        /// unexpected exception skips the cleanup at the end.
        /// </summary>
        public static async Task TestDisposalAndCleanup()
        {
            Console.WriteLine("Starting disposal and cleanup tests...");
            
            Directory.CreateDirectory(TestDirectory);

            // Test 1: HttpFileDownloadClient disposal
            Console.WriteLine("Test 1: HttpFileDownloadClient disposal");
            var httpClient = new HttpClient();
            var downloadClient = new HttpFileDownloadClient(httpClient);
            
            string testFile = Path.Combine(TestDirectory, "disposal_test.bin");
            // StartAsync is called but not awaited, so the task can still be running when the
            // client is disposed on the next line.
            var downloadTask = downloadClient.MakeDownload(TestUrl, testFile).StartAsync();
            
            downloadClient.Dispose();
            Console.WriteLine("HttpFileDownloadClient disposed");
            
            try
            {
                // Only ObjectDisposedException is caught. Any other exception, or normal
                // completion, continues or leaves the method; a thrown exception reaches
                // RunAllTests, which then skips the two remaining tests.
                await downloadTask;
            }
            catch (ObjectDisposedException)
            {
                Console.WriteLine("Expected ObjectDisposedException caught");
            }

            // Test 2: DownloadManager disposal
            Console.WriteLine("Test 2: DownloadManager disposal");
            // No using here; this job manager is disposed explicitly below, while the job enqueued
            // on it may still be pending or running.
            var jobManager = new JobManager();
            var downloadManager = new DownloadManager(jobManager);
            
            // Add some work
            using var httpClient2 = new HttpClient();
            using var downloadClient2 = new HttpFileDownloadClient(httpClient2);
            var handler = new FileDownloadHandler(downloadClient2);
            downloadManager.RegisterRequestHandlerFactory<FileDownloadRequest, string>(() => handler);
            
            var request = new FileDownloadRequest(TestUrl, testFile);
            // The returned job ID is discarded and the job is never awaited.
            downloadManager.Enqueue(request);
            
            Console.WriteLine("DownloadManager cleanup completed");

            // These explicit disposals run before the `using var` clients above, which are
            // disposed when the method returns, downloadClient2 first and httpClient2 after it.
            httpClient.Dispose();
            jobManager.Dispose();
            // testFile is the same path used by Test 1, so this removes whichever download wrote
            // it last.
            if (File.Exists(testFile)) File.Delete(testFile);
        }

        /// <summary>
        /// Enqueues one FileDownloadRequest that carries a CacheManager, prints the request's
        /// properties and key, and waits for the job. Any exception is caught and printed.
        /// </summary>
        public static async Task TestCustomRequestTypes()
        {
            Console.WriteLine("Starting custom request types tests...");
            
            Directory.CreateDirectory(TestDirectory);

            using var jobManager = new JobManager();
            var downloadManager = new DownloadManager(jobManager);

            try
            {
                // Test 1: Custom request with cache manager
                Console.WriteLine("Test 1: Custom request with cache manager");
                string cacheDir = Path.Combine(TestDirectory, "custom_cache");
                var cacheManager = new CacheManager(cacheDir, TimeSpan.FromMinutes(5));
                
                using var httpClient = new HttpClient();
                using var downloadClient = new HttpFileDownloadClient(httpClient);
                var handler = new FileDownloadHandler(downloadClient);
                
                downloadManager.RegisterRequestHandlerFactory<FileDownloadRequest, string>(() => handler);
                
                string testFile = Path.Combine(TestDirectory, "custom_test.bin");
                // The third argument attaches the cache manager to the request. The properties
                // printed below read back what the request holds.
                var request = new FileDownloadRequest(TestUrl, testFile, cacheManager);
                
                Console.WriteLine($"Request URL: {request.Url}");
                Console.WriteLine($"Request save location: {request.SaveLocation}");
                Console.WriteLine($"Request cache manager: {request.CacheManager != null}");
                // GetRequestKey is printed as returned. The key format is defined by the request
                // type.
                Console.WriteLine($"Request key: {request.GetRequestKey()}");
                
                var jobId = downloadManager.Enqueue(request);
                await downloadManager.WaitForAllDownloadsToComplete();
                
                Console.WriteLine($"Custom request completed with job ID: {jobId}");
                Console.WriteLine($"File downloaded: {File.Exists(testFile)}");
                
                // Cleanup
                if (File.Exists(testFile)) File.Delete(testFile);
                // Cleanup sits inside the try, so an earlier exception skips it. RunAllTests still
                // removes these paths when it deletes TestDirectory recursively.
                if (Directory.Exists(cacheDir)) Directory.Delete(cacheDir, recursive: true);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error in custom request types test: {ex.Message}");
            }
        }

        /// <summary>
        /// Enqueues ten downloads to distinct paths on a manager configured for five concurrent
        /// jobs and one retry, waits for all of them, prints timing and statistics, then deletes
        /// the files.
        /// </summary>
        public static async Task TestPerformanceAndStress()
        {
            Console.WriteLine("Starting performance and stress tests...");
            
            Directory.CreateDirectory(TestDirectory);

            // Ten requests against a limit of five concurrent jobs, with every job sharing the one
            // handler and download client registered below.
            using var jobManager = new JobManager(new JobManagerConfig { MaxConcurrentJobs = 5, MaxRetryAttempts = 1 }); // Try 5 concurrent downloads
            var downloadManager = new DownloadManager(jobManager);

            try
            {
                // Test 1: High concurrency
                Console.WriteLine("Test 1: High concurrency");
                using var httpClient = new HttpClient();
                using var downloadClient = new HttpFileDownloadClient(httpClient);
                var handler = new FileDownloadHandler(downloadClient);
                downloadManager.RegisterRequestHandlerFactory<FileDownloadRequest, string>(() => handler);
                
                var downloads = new List<int>();
                var startTime = DateTime.Now;
                
                // Each iteration writes to its own stress_test file, so the ten requests differ by
                // save path while sharing one URL.
                for (int i = 0; i < 10; i++)
                {
                    string testFile = Path.Combine(TestDirectory, $"stress_test_{i}.bin");
                    var request = new FileDownloadRequest(TestUrl, testFile);
                    var jobId = downloadManager.Enqueue(request);
                    downloads.Add(jobId);
                }
                
                await downloadManager.WaitForAllDownloadsToComplete();
                var elapsed = DateTime.Now - startTime;
                
                Console.WriteLine($"Stress test completed in {elapsed.TotalMilliseconds}ms");
                Console.WriteLine($"Downloads: {downloads.Count}");
                Console.WriteLine($"Statistics: {downloadManager.Statistics}");
                // SuccessRate is printed as given with "%" appended, with no ×100 scaling unlike
                // the progress fractions elsewhere.
                Console.WriteLine($"Success rate: {downloadManager.Statistics.SuccessRate:F2}%");
                
                // Cleanup
                for (int i = 0; i < 10; i++)
                {
                    string testFile = Path.Combine(TestDirectory, $"stress_test_{i}.bin");
                    if (File.Exists(testFile)) File.Delete(testFile);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error in performance test: {ex.Message}");
            }
        }

        /// <summary>
        /// Runs every test in sequence and deletes the test directory at the end. A test that
        /// throws stops the ones after it, since all eleven sit in one try.
        /// </summary>
        public static async Task RunAllTests()
        {
            Console.WriteLine("=== Starting comprehensive Download tests ===");
            
            try
            {
                // Basic, multi-segment, manager, cache, throttling, metadata and disposal tests
                // let exceptions escape. Error handling, concurrent, custom request and stress
                // tests catch their own exceptions.
                await TestBasicDownloadClient();
                await TestMultiSegmentDownload();
                await TestDownloadManager();
                await TestErrorHandling();
                await TestCacheFunctionality();
                await TestConcurrentDownloads();
                await TestBandwidthThrottling();
                await TestMetadataPersistence();
                await TestDisposalAndCleanup();
                await TestCustomRequestTypes();
                await TestPerformanceAndStress();
                
                // Printed whenever no test threw, even if tests that catch internally reported
                // failures along the way.
                Console.WriteLine("=== All Download tests completed successfully ===");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Test failed: {ex.Message}");
                Console.WriteLine($"Stack trace: {ex.StackTrace}");
            }
            finally
            {
                // Final cleanup
                if (Directory.Exists(TestDirectory))
                {
                    // The recursive delete runs even after a failure and removes any files left
                    // behind. If a file in the directory is still open, Directory.Delete can
                    // throw, and that exception leaves this method.
                    Directory.Delete(TestDirectory, recursive: true);
                    Console.WriteLine("Test directory cleaned up");
                }
            }
        }
    }
}
