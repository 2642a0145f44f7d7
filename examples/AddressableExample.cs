using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Elrenex.Unity.Addressable;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Examples;

public static class AddressableExample
{
    /// <summary>
    /// Resolves package identifiers to catalog paths from a fixed table; prefetch finds nothing.
    /// </summary>
    public class TableResolver : IRegistryResolver
    {
        /// <summary>
        /// The table is held by reference, not copied, so later changes to the caller's dictionary
        /// show up in TryResolve, and ClearCache empties the caller's dictionary too.
        /// </summary>
        private readonly Dictionary<string, string> _catalogs;

        public TableResolver(Dictionary<string, string> catalogs) => _catalogs = catalogs;

        public bool TryResolve(ScopedKey scopedKey, out string catalogUrl) => _catalogs.TryGetValue(scopedKey.GetPackageIdentifier(), out catalogUrl);

        public Task<string> PrefetchAsync(string packageIdentifier) => Task.FromResult<string>(null);

        /// <summary>
        /// Clearing drops the table itself, so afterwards every TryResolve on this resolver returns
        /// false.
        /// </summary>
        public void ClearCache() => _catalogs.Clear();
    }

    public static async Task Run()
    {
        var folder = Directory.CreateTempSubdirectory("addressable-example").FullName;
        var catalog = Path.Combine(folder, "catalog.json");
        File.WriteAllText(catalog, "{\"assets\":[" +
            "{\"key\":\"Assets/Cube.prefab\",\"type\":\"GameObject\",\"bundle\":\"prefabs.bundle\"}," +
            "{\"key\":\"Assets/Icon.png\",\"type\":\"Texture2D\",\"bundle\":\"textures.bundle\"}]}");
        // Only the sizes of these zero-filled bundles matter. The Addressables stub copies a
        // bundle 16 KiB at a time, so the 512 KiB prefab bundle takes 32 reads and the download
        // passes many progress steps, while the 128 KiB texture bundle takes 8.
        File.WriteAllBytes(Path.Combine(folder, "prefabs.bundle"), new byte[512 * 1024]);
        File.WriteAllBytes(Path.Combine(folder, "textures.bundle"), new byte[128 * 1024]);

        // The engine's part: a scene object whose serialized config it fills, activated so that
        // Awake and Start run.
        var loaderObject = new GameObject("ScopedAddressableLoader");
        // Keeping the object inactive while the component is added holds back Awake until the
        // private config field has been filled by reflection below.
        loaderObject.SetActive(false);
        var loader = loaderObject.AddComponent<ScopedAddressableLoader>();
        // The null-forgiving GetField relies on a non-public instance field named config; without
        // such a field GetField returns null and this line throws NullReferenceException.
        typeof(ScopedAddressableLoader).GetField("config", BindingFlags.Instance | BindingFlags.NonPublic)!
            .SetValue(loader, ScriptableObject.CreateInstance<ScopedAddressableLoaderConfig>());
        loaderObject.SetActive(true);

        // The dictionary key has to match what GetPackageIdentifier returns for the keys used
        // below; keys of any other package get false from TryResolve.
        loader.RegisterResolver(new TableResolver(new Dictionary<string, string> { ["@example-org/demo@1.0.0"] = catalog }));

        const string cube = "@example-org/demo@1.0.0#Assets/Cube.prefab";
        var reports = new List<string>();
        await loader.DownloadAssetAsync(loader.ParseScopedKey(cube), new Progress<float>(p => reports.Add(p.ToString("P0"))));
        // Progress<T> posts each report to the captured synchronization context or the thread
        // pool, so reports can still arrive after the download completes; the short wait lets them
        // land before the first and last are read.
        await Task.Delay(50);
        Console.WriteLine($"Downloaded {cube}; progress from {reports[0]} to {reports[^1]} through {reports.Distinct().Count()} distinct values");

        var icon = await loader.LoadAssetAsync<Texture2D>("@example-org/demo@1.0.0#Assets/Icon.png");
        // The using block disposes the load result when it ends; the line after the block prints
        // handle validity again, so the two outputs show the effect of disposing.
        using (icon)
        {
            Console.WriteLine($"Loaded {icon.Result.GetType().Name} '{icon.Result.name}', handle valid: {icon.Handle.IsValid()}");
        }
        Console.WriteLine($"After disposing the result the handle is valid: {icon.Handle.IsValid()}");

        var parent = new GameObject("Level");
        var instance = await loader.InstantiateAsync(cube, parent.transform);
        Console.WriteLine($"Instantiated '{instance.name}' under '{instance.transform.parent.name}'");

        try
        {
            // Unlike the other keys this one has no leading @ and no version; only
            // ScopedKeyParseException is caught, so any other exception ends Run.
            await loader.InstantiateAsync("example-org/demo#Cube");
        }
        catch (ScopedKeyParseException ex)
        {
            Console.WriteLine($"Malformed key refused: {ex.Message}");
        }
        // The null-conditional call turns a null result into the text "null", so these two lines
        // print whether the loader gives null or an object for an unresolved package or an absent
        // asset.
        Console.WriteLine($"Unknown package gives: {(await loader.LoadAssetAsync<Texture2D>("@other-org/unknown@1.0.0#Assets/Icon.png"))?.ToString() ?? "null"}");
        Console.WriteLine($"Missing asset gives: {(await loader.LoadAssetAsync<Texture2D>("@example-org/demo@1.0.0#Assets/Missing.png"))?.ToString() ?? "null"}");

        loader.Cleanup();
        loader.CleanBundleCache();
        // CleanBundleCache is not awaited here, and the stub deletes the folder on a thread-pool
        // task, so the pause gives that deletion time before the check; the path checked is the
        // one the stub uses as its cache folder.
        await Task.Delay(200);
        Console.WriteLine($"Bundle cache folder exists after CleanBundleCache: {Directory.Exists(Path.Combine(Application.persistentDataPath, "AddressablesCache"))}");

        // This key has no version part; the ?? "none" below prints a null Version as "none".
        var parsed = ScopedKeyParser.ParseScopedKey("@example-org/demo#Assets/Cube.prefab");
        Console.WriteLine($"Parsed: organization {parsed.Organization}, package {parsed.PackageName}, version {parsed.Version ?? "none"}, asset {parsed.AssetName}");
        var package = ScopedKeyParser.ParsePackageKey("@example-org/demo@2.1.0");
        Console.WriteLine($"Package key: {package} (version {package.Version})");
        Console.WriteLine($"Built: {ScopedKeyParser.CreateScopedKey("example-org", "demo", "Assets/Cube.prefab", "1.0.0")}, {ScopedKeyParser.CreatePackageKey("example-org", "demo", "2.1.0")}");
        Directory.Delete(folder, recursive: true);
    }
}
