/*
 * Shows the AsTask extension on Addressables operation handles, run against the Addressables stub.
 * It awaits a 4 MiB bundle download with progress, a load whose token is already cancelled, and a
 * catalog load that fails because its file does not exist. The bundle cache is emptied at start
 * and end so the download copies the bundle and nothing is left behind.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Elrenex.Unity.AsyncOperations;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.ResourceLocations;

namespace Examples;

public static class AsyncOperationsExample
{
    public static async Task Run()
    {
        var folder = Directory.CreateTempSubdirectory("asyncoperations-example").FullName;
        var catalogPath = Path.Combine(folder, "catalog.json");
        File.WriteAllText(catalogPath, "{\"assets\":[{\"key\":\"Assets/Big.prefab\",\"type\":\"GameObject\",\"bundle\":\"big.bundle\"}]}");
        // With the stub copying 16 KiB per read, 4 MiB is 256 reads, each adding to the downloaded
        // byte count, so progress passes through many values.
        File.WriteAllBytes(Path.Combine(folder, "big.bundle"), new byte[4 * 1024 * 1024]);
        await Addressables.CleanBundleCache().Task;

        var catalog = await Addressables.LoadContentCatalogAsync(catalogPath).AsTask();
        catalog.Locate("Assets/Big.prefab", typeof(GameObject), out IList<IResourceLocation> locations);

        var reports = new List<float>();
        // The lock is there because Progress<T> callbacks can run on several thread-pool threads
        // at once, and List<T> is not thread-safe.
        var succeeded = await Addressables.DownloadDependenciesAsync(locations).AsTask(new Progress<float>(p => { lock (reports) reports.Add(p); }));
        // Progress callbacks are posted rather than run inline, so some can land after the await;
        // the pause lets them arrive before reports is read.
        await Task.Delay(50);
        Console.WriteLine($"Download awaited: succeeded {succeeded}, progress from {reports[0]:P0} to {reports[^1]:P0} through {reports.Distinct().Count()} distinct values");

        try
        {
            // The token is created already cancelled, so the catch expects the wait to end with
            // OperationCanceledException.
            await Addressables.LoadAssetAsync<GameObject>(locations[0]).AsTask(null, new CancellationToken(true));
        }
        catch (OperationCanceledException)
        {
            Console.WriteLine("Cancelled wait: OperationCanceledException");
        }

        // The stub reads the catalog file inside the operation, so the missing file makes the
        // operation fail rather than this call throw.
        var failed = Addressables.LoadContentCatalogAsync(Path.Combine(folder, "missing.json"));
        // Casting to the non-generic handle selects that AsTask overload; its awaited value is
        // printed next to the handle's Status and the exception type.
        Console.WriteLine($"Failed operation: AsTask gives {await ((UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle)failed).AsTask()}, status {failed.Status}, {failed.OperationException.GetType().Name}");

        await Addressables.CleanBundleCache().Task;
        Directory.Delete(folder, recursive: true);
    }
}
