/*
 * Runs the scoped addressable loader and the AsTask extensions against a real catalog on disk.
 * Each test gets a new temp folder holding a two-entry JSON catalog and two zero-filled bundles
 * (64 KB and 8 MB), and PERSISTENT_DATA_PATH points inside it. Dispose destroys the created
 * objects, clears the variable and deletes the folder. StartLoader builds a loader the way the
 * engine would, and the Resolver fakes log every resolve and prefetch call into a shared list so
 * call order can be checked. DownloadSize and Locate ask Addressables directly, so a test can tell
 * a cached bundle (size 0) from one that still needs fetching.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Elrenex.Unity.Addressable;
using Elrenex.Unity.AsyncOperations;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests;

/// <summary>
/// The "engine" collection turns off parallel runs, because these tests share global Addressables
/// state and a process-wide environment variable.
/// </summary>
[Collection("engine")]
public sealed class AddressableTests : IDisposable
{
    private const string Cube = "@org/pack@1.0.0#Assets/Cube.prefab";
    private const string Icon = "@org/pack@1.0.0#Assets/Icon.png";
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own folder, catalog and
    /// bundles.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("addressable-tests").FullName;
    private readonly string _catalog;
    private readonly List<Object> _created = new();

    public AddressableTests()
    {
        // The data path lives inside the temp folder, so anything kept under it is removed with
        // that folder in Dispose.
        Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", Path.Combine(_dir, "data"));
        _catalog = Path.Combine(_dir, "catalog.json");
        WriteCatalog();
        File.WriteAllBytes(Path.Combine(_dir, "prefabs.bundle"), new byte[64 * 1024]);
        // The 8 MB size lets the cancellation test show the bundle was not kept: the full 8 MB is
        // still to download afterwards.
        File.WriteAllBytes(Path.Combine(_dir, "textures.bundle"), new byte[8 * 1024 * 1024]);
    }

    public void Dispose()
    {
        _created.ForEach(Object.Destroy);
        Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", null);
        Directory.Delete(_dir, recursive: true);
    }

    /// <summary>
    /// Catalog keys omit the package prefix. Each entry names a type and a bundle file, and that
    /// file sits next to the catalog.
    /// </summary>
    private void WriteCatalog() => File.WriteAllText(_catalog, "{\"assets\":[" +
        "{\"key\":\"Assets/Cube.prefab\",\"type\":\"GameObject\",\"bundle\":\"prefabs.bundle\"}," +
        "{\"key\":\"Assets/Icon.png\",\"type\":\"Texture2D\",\"bundle\":\"textures.bundle\"}]}");

    /// <summary>
    /// Report takes a lock on the list because progress may be reported from other threads.
    /// </summary>
    private sealed class Recorder : IProgress<float>
    {
        public readonly List<float> Values = new();

        public void Report(float value)
        {
            lock (Values) Values.Add(value);
        }
    }

    /// <summary>
    /// TryResolve succeeds only when Resolves is set and hands it back as the catalog URL.
    /// PrefetchAsync returns Prefetches, which may be null. Several resolvers can share one Calls
    /// list, so the list records the order across all of them.
    /// </summary>
    private sealed class Resolver : IRegistryResolver
    {
        public readonly string Name;
        public readonly List<string> Calls;
        public string Resolves;
        public string Prefetches;

        public Resolver(string name, List<string> calls)
        {
            Name = name;
            Calls = calls;
        }

        public bool TryResolve(ScopedKey scopedKey, out string catalogUrl)
        {
            Calls.Add(Name + " resolve " + scopedKey.GetPackageIdentifier());
            catalogUrl = Resolves;
            return Resolves != null;
        }

        public Task<string> PrefetchAsync(string packageIdentifier)
        {
            Calls.Add(Name + " prefetch " + packageIdentifier);
            return Task.FromResult(Prefetches);
        }

        public void ClearCache()
        {
        }
    }

    /// <summary>
    /// Does the engine's part: fills the serialized fields, then activates the object so that
    /// Awake and Start run.
    /// </summary>
    private ScopedAddressableLoader StartLoader(params IRegistryResolver[] configured)
    {
        var config = ScriptableObject.CreateInstance<ScopedAddressableLoaderConfig>();
        typeof(ScopedAddressableLoaderConfig).GetField("registryResolvers", BindingFlags.Instance | BindingFlags.NonPublic)!
            .SetValue(config, configured.ToList());
        var go = new GameObject("loader");
        _created.Add(go);
        // The object stays inactive while the component is added, so Awake is held back until the
        // private config field is filled.
        go.SetActive(false);
        var loader = go.AddComponent<ScopedAddressableLoader>();
        typeof(ScopedAddressableLoader).GetField("config", BindingFlags.Instance | BindingFlags.NonPublic)!.SetValue(loader, config);
        go.SetActive(true);
        return loader;
    }

    /// <summary>
    /// This resolver always resolves to the temp catalog. A caller can pass a list to record its
    /// calls.
    /// </summary>
    private Resolver Table(List<string> calls = null) => new Resolver("table", calls ?? new List<string>()) { Resolves = _catalog };

    /// <summary>
    /// This is the number of bytes still to fetch for the location's bundle. Zero means the bundle
    /// is already cached.
    /// </summary>
    private static long DownloadSize(IResourceLocation location) => Addressables.GetDownloadSizeAsync(new[] { location }).Task.Result;

    private IResourceLocation Locate(string key, string catalog = null)
    {
        // Loads the catalog, looks the key up as any Object, and returns the first location found.
        Addressables.LoadContentCatalogAsync(catalog ?? _catalog).Task.Result.Locate(key, typeof(Object), out var locations);
        return locations[0];
    }

    [Fact]
    public async Task LoaderDownloadsLoadsAndInstantiatesByScopedKey()
    {
        var loader = StartLoader(Table());
        var progress = new Recorder();
        await loader.DownloadAssetAsync(loader.ParseScopedKey(Cube), progress);
        // A fresh download reports 0 first and 1 last. After it, the cube's bundle needs 0 bytes.
        Assert.Equal(0f, progress.Values[0]);
        Assert.Equal(1f, progress.Values[^1]);
        Assert.Equal(0, DownloadSize(Locate("Assets/Cube.prefab")));
        var cached = new Recorder();
        await loader.DownloadAssetAsync(loader.ParseScopedKey(Cube), cached);
        // For a bundle that is already cached, the only report is 1.
        Assert.Equal(new[] { 1f }, cached.Values);

        var icon = await loader.LoadAssetAsync<Texture2D>(Icon);
        Assert.Equal("Icon", icon.Result.name);
        Assert.True(icon.Handle.IsValid());
        icon.Dispose();
        // Disposing the result releases its handle, and a second Dispose must not throw.
        Assert.False(icon.Handle.IsValid());
        icon.Dispose();

        var parent = new GameObject("level");
        _created.Add(parent);
        // InstantiateAsync loads the prefab by scoped key and puts the clone under the given
        // parent.
        var instance = await loader.InstantiateAsync(Cube, parent.transform);
        Assert.Equal("Cube(Clone)", instance.name);
        Assert.Same(parent.transform, instance.transform.parent);

        loader.Cleanup();
    }

    /// <summary>
    /// Two package versions each ship a bundle named props.bundle in separate folders. Both must be
    /// fetched: each needs 1024 bytes before its own download and 0 once both are done. So a shared
    /// file name does not make the two bundles count as one.
    /// </summary>
    [Fact]
    public async Task BundlesOfOneFileNameFromTwoPackagesAreBothFetched()
    {
        var resolver = Table();
        var loader = StartLoader(resolver);
        var locations = new List<IResourceLocation>();
        foreach (var version in new[] { "1.0.0", "2.0.0" })
        {
            var folder = Directory.CreateDirectory(Path.Combine(_dir, version)).FullName;
            // The resolver is pointed at this version's catalog before the key is parsed and
            // downloaded.
            resolver.Resolves = Path.Combine(folder, "catalog.json");
            File.WriteAllText(resolver.Resolves, "{\"assets\":[{\"key\":\"Assets/Crate.prefab\",\"type\":\"GameObject\",\"bundle\":\"props.bundle\"}]}");
            File.WriteAllBytes(Path.Combine(folder, "props.bundle"), new byte[1024]);
            locations.Add(Locate("Assets/Crate.prefab", resolver.Resolves));
            Assert.Equal(1024, DownloadSize(locations[^1]));
            await loader.DownloadAssetAsync(loader.ParseScopedKey($"@acme/props@{version}#Assets/Crate.prefab"));
        }
        Assert.All(locations, location => Assert.Equal(0, DownloadSize(location)));
    }

    [Fact]
    public async Task ResolversAreAskedInOrderWithPrefetchAsFallback()
    {
        var calls = new List<string>();
        var first = new Resolver("first", calls);
        var second = new Resolver("second", calls) { Resolves = _catalog };
        var loader = StartLoader(first);
        // The first resolver resolves nothing and prefetches null. This first call only needs to
        // finish without throwing.
        await loader.DownloadAssetAsync(loader.ParseScopedKey(Cube));
        loader.RegisterResolver(second);
        // The second registration of the same resolver adds nothing. The expected log holds just
        // one "second resolve".
        loader.RegisterResolver(second);
        calls.Clear();
        await loader.DownloadAssetAsync(loader.ParseScopedKey(Cube));
        // Resolvers are asked in order: configured ones first, then registered ones.
        Assert.Equal(new[] { "first resolve @org/pack@1.0.0", "second resolve @org/pack@1.0.0" }, calls);

        calls.Clear();
        second.Resolves = null;
        second.Prefetches = _catalog;
        // A key with no version gives the identifier "@org/pack". Once no resolver resolves it,
        // each is asked to prefetch in the same order, and the second one's catalog is used.
        await loader.DownloadAssetAsync(loader.ParseScopedKey("@org/pack#Assets/Cube.prefab"));
        Assert.Equal(new[] { "first resolve @org/pack", "second resolve @org/pack", "first prefetch @org/pack", "second prefetch @org/pack" }, calls);

        second.Prefetches = null;
        // An unknown package, or an asset missing from a known catalog, gives null instead of an
        // exception.
        Assert.Null(await loader.LoadAssetAsync<GameObject>("@org/other#Assets/Cube.prefab"));
        Assert.Null(await loader.LoadAssetAsync<GameObject>("@org/pack@1.0.0#Assets/Missing.prefab"));
    }

    [Fact]
    public async Task ACatalogIsLoadedOncePerUrlAndAgainAfterAFailure()
    {
        File.Delete(_catalog);
        var loader = StartLoader(Table());
        // Loading a missing catalog surfaces the FileNotFoundException.
        await Assert.ThrowsAsync<FileNotFoundException>(() => loader.LoadAssetAsync<GameObject>(Cube));

        WriteCatalog();
        // After the catalog is rewritten the load succeeds, so the earlier failure was not kept
        // for this URL.
        using (var cube = await loader.LoadAssetAsync<GameObject>(Cube))
            Assert.Equal("Cube", cube.Result.name);

        // The file now holds invalid JSON, yet the load still works. The catalog already loaded
        // for this URL is reused rather than read again.
        File.WriteAllText(_catalog, "not json");
        using (var again = await loader.LoadAssetAsync<GameObject>(Cube))
            Assert.NotNull(again.Result);
    }

    [Fact]
    public async Task CancellingDuringADownloadReleasesItsHandle()
    {
        var loader = StartLoader(Table());
        // The token is cancelled before the call starts, so the download must end with a
        // cancellation exception.
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() =>
            loader.DownloadAssetAsync(loader.ParseScopedKey(Icon), null, new CancellationToken(true)));
        // The pause gives the released operation time to settle before the cache is checked.
        await Task.Delay(300);
        // The full 8 MB is still needed, so nothing from the cancelled download was kept.
        Assert.Equal(8 * 1024 * 1024, DownloadSize(Locate("Assets/Icon.png")));
    }

    [Fact]
    public void ScopedKeysParseInTheirTwoFormsAndRefuseOthers()
    {
        // The form is "@org/package[@version]#asset". The asset part may contain spaces, and
        // PackageKey is everything before '#'.
        var key = ScopedKeyParser.ParseScopedKey("@org/pack@2.0#Assets/A B.prefab");
        Assert.Equal(("org", "pack", "2.0", "Assets/A B.prefab", "@org/pack@2.0"), (key.Organization, key.PackageName, key.Version, key.AssetName, key.PackageKey));
        Assert.Equal("@org/pack@2.0#Assets/A B.prefab", key.GetAssetPath());
        // The version is optional and comes back null when left out.
        Assert.Null(ScopedKeyParser.ParseScopedKey("@org/pack#a").Version);

        // The rejected inputs are null, empty, no leading '@', no '#', no package name, and an
        // empty organization.
        foreach (var bad in new[] { null, "", "org/pack#a", "@org/pack", "@org#a", "@/pack#a" })
        {
            Assert.Throws<ScopedKeyParseException>(() => ScopedKeyParser.ParseScopedKey(bad));
            Assert.False(ScopedKeyParser.TryParseScopedKey(bad, out _));
        }

        Assert.Equal("1.0", ScopedKeyParser.ParsePackageKey("@org/pack@1.0").Version);
        // ParsePackageKey requires a version, unlike ParseScopedKey.
        Assert.Throws<ScopedKeyParseException>(() => ScopedKeyParser.ParsePackageKey("@org/pack"));
        Assert.Equal("org", ScopedKeyParser.ExtractPackageInfo("@org/pack@1#a").Organization);
        Assert.Equal("@org/pack#a", ScopedKeyParser.CreateScopedKey("org", "pack", "a"));
        // CreateScopedKey with no version leaves out "@version", but CreatePackageKey rejects a
        // null version.
        Assert.Throws<ArgumentException>(() => ScopedKeyParser.CreatePackageKey("org", "pack", null));
    }

    [Fact]
    public async Task AsTaskReportsProgressHonoursCancellationAndReportsFailure()
    {
        var location = Locate("Assets/Icon.png");
        var pending = Addressables.DownloadDependenciesAsync(new[] { location });
        // AsTask with a token that is already cancelled throws at once.
        await Assert.ThrowsAsync<OperationCanceledException>(() => pending.AsTask(null, new CancellationToken(true)));
        Addressables.Release(pending);
        // WhenAny waits for the released operation to finish without rethrowing its outcome. The
        // cache is cleaned afterwards so the next load must download again.
        await Task.WhenAny(pending.Task);
        await Addressables.CleanBundleCache().Task;

        var loading = new Recorder();
        // The bundle cache is cleaned first, so this load downloads and must report at least one
        // progress value strictly between 0 and 1.
        Assert.Equal("Icon", (await Addressables.LoadAssetAsync<Texture2D>(location).AsTask(loading)).name);
        Assert.Contains(loading.Values, p => p > 0 && p < 1);

        await Addressables.CleanBundleCache().Task;
        var progress = new Recorder();
        Assert.True(await Addressables.DownloadDependenciesAsync(new[] { location }).AsTask(progress));
        Assert.Contains(progress.Values, p => p > 0 && p < 1);

        var failed = Addressables.LoadContentCatalogAsync(Path.Combine(_dir, "missing.json"));
        // When the operation fails, the untyped AsTask gives false and the typed AsTask gives a
        // null result, rather than throwing.
        Assert.False(await ((AsyncOperationHandle)failed).AsTask());
        Assert.Null(await failed.AsTask());
        Assert.Equal(AsyncOperationStatus.Failed, failed.Status);
    }
}
