// Stand-in for the Addressables package: catalogs are small JSON files of this stand-in's own
// making, at a file path or URL:
//   {"assets":[{"key":"Assets/Cube.prefab","type":"GameObject","bundle":"cube.bundle"}]}
// Each bundle file sits beside its catalog. A bundle not yet in the local cache folder
// (Application.persistentDataPath/AddressablesCache, where a bundle is known by its source) counts
// toward the download size and is copied in by DownloadDependenciesAsync, or by a load that needs
// it, with progress. Loaded and instantiated assets are engine
// stand-in objects of the asked type, named after the key. Not the package itself.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.AddressableAssets.ResourceLocators;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;

namespace UnityEngine.ResourceManagement.ResourceLocations
{
    public interface IResourceLocation
    {
        /// <summary>
        /// Where the asset's bundle is fetched from.
        /// </summary>
        string InternalId { get; }

        string PrimaryKey { get; }

        Type ResourceType { get; }
    }
}

namespace UnityEngine.AddressableAssets.ResourceLocators
{
    public interface IResourceLocator
    {
        bool Locate(object key, Type type, out IList<IResourceLocation> locations);
    }
}

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        private static readonly HttpClient Http = new();

        private sealed class Location : IResourceLocation
        {
            public string InternalId { get; init; } = "";
            public string PrimaryKey { get; init; } = "";
            public Type ResourceType { get; init; } = typeof(Object);
        }

        private sealed class Catalog : IResourceLocator
        {
            public readonly List<Location> Locations = new();

            public bool Locate(object key, Type type, out IList<IResourceLocation> locations)
            {
                locations = Locations.Where(l => l.PrimaryKey == key as string && type.IsAssignableFrom(l.ResourceType)).ToList<IResourceLocation>();
                return locations.Count > 0;
            }
        }

        private static string CacheFolder => Path.Combine(Application.persistentDataPath, "AddressablesCache");

        private static string CachedPath(IResourceLocation location) =>
            Path.Combine(CacheFolder, Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(location.InternalId))) + Path.GetExtension(location.InternalId));

        private static AsyncOperationHandle<T> Run<T>(Func<OperationState, Task<T>> work)
        {
            var state = new OperationState();
            return new AsyncOperationHandle<T>(state, Task.Run(() => work(state)));
        }

        /// <summary>
        /// Gives an empty locator at once in this stub, whereas Unity's
        /// Addressables.InitializeAsync loads the runtime settings and content catalog.
        /// </summary>
        public static AsyncOperationHandle<IResourceLocator> InitializeAsync() =>
            Run<IResourceLocator>(state => Task.FromResult<IResourceLocator>(new Catalog()));

        public static AsyncOperationHandle<IResourceLocator> LoadContentCatalogAsync(string catalogPath) =>
            Run<IResourceLocator>(async state =>
            {
                var isUrl = catalogPath.StartsWith("http://") || catalogPath.StartsWith("https://");
                var json = isUrl ? await Http.GetStringAsync(catalogPath) : await File.ReadAllTextAsync(catalogPath);
                var catalog = new Catalog();
                foreach (var asset in JsonDocument.Parse(json).RootElement.GetProperty("assets").EnumerateArray())
                {
                    var bundle = asset.GetProperty("bundle").GetString()!;
                    catalog.Locations.Add(new Location
                    {
                        PrimaryKey = asset.GetProperty("key").GetString()!,
                        ResourceType = typeof(Object).Assembly.GetType("UnityEngine." + asset.GetProperty("type").GetString())
                            ?? throw new InvalidDataException($"Unknown asset type in catalog {catalogPath}"),
                        InternalId = isUrl ? new Uri(new Uri(catalogPath), bundle).ToString() : Path.Combine(Path.GetDirectoryName(catalogPath)!, bundle)
                    });
                }
                return catalog;
            });

        /// <summary>
        /// The bytes of the locations' bundles that are not in the cache yet.
        /// </summary>
        public static AsyncOperationHandle<long> GetDownloadSizeAsync(IEnumerable<IResourceLocation> locations) =>
            Run(async state =>
            {
                long size = 0;
                foreach (var location in locations.GroupBy(l => l.InternalId).Select(g => g.First()).Where(l => !File.Exists(CachedPath(l))))
                    size += await SizeOf(location.InternalId);
                return size;
            });

        private static async Task<long> SizeOf(string source)
        {
            if (!source.StartsWith("http://") && !source.StartsWith("https://"))
                return new FileInfo(source).Length;
            using var response = await Http.SendAsync(new HttpRequestMessage(HttpMethod.Head, source));
            return response.EnsureSuccessStatusCode().Content.Headers.ContentLength ?? 0;
        }

        /// <summary>
        /// Copies the missing bundles into the cache; releasing the handle stops the copy.
        /// </summary>
        public static AsyncOperationHandle DownloadDependenciesAsync(IList<IResourceLocation> locations, bool autoReleaseHandle = false)
        {
            var handle = Run<bool>(async state =>
            {
                var missing = locations.GroupBy(l => l.InternalId).Select(g => g.First()).Where(l => !File.Exists(CachedPath(l))).ToList();
                foreach (var location in missing)
                    Interlocked.Add(ref state.TotalBytes, await SizeOf(location.InternalId));
                foreach (var location in missing)
                    await Download(location, state);
                if (autoReleaseHandle)
                    state.Released = true;
                return true;
            });
            return handle;
        }

        private static async Task Download(IResourceLocation location, OperationState state)
        {
            Directory.CreateDirectory(CacheFolder);
            var partial = CachedPath(location) + ".part";
            var source = location.InternalId;
            try
            {
                await using (var input = source.StartsWith("http://") || source.StartsWith("https://") ? await Http.GetStreamAsync(source) : File.OpenRead(source))
                await using (var output = File.Create(partial))
                {
                    var buffer = new byte[16 * 1024];
                    int read;
                    while ((read = await input.ReadAsync(buffer, state.Cancellation.Token)) > 0)
                    {
                        await output.WriteAsync(buffer.AsMemory(0, read), state.Cancellation.Token);
                        Interlocked.Add(ref state.DownloadedBytes, read);
                        await Task.Yield();
                    }
                }
                File.Move(partial, CachedPath(location), overwrite: true);
            }
            finally
            {
                File.Delete(partial);
            }
        }

        /// <summary>
        /// Downloads the bundle if needed, then gives a stand-in object of the asked type.
        /// </summary>
        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(IResourceLocation location) where TObject : Object =>
            Run(async state => (TObject)await Load(location, typeof(TObject), state));

        private static async Task<Object> Load(IResourceLocation location, Type type, OperationState state)
        {
            if (!File.Exists(CachedPath(location)))
            {
                Interlocked.Add(ref state.TotalBytes, await SizeOf(location.InternalId));
                await Download(location, state);
            }
            var assetType = type.IsAssignableFrom(location.ResourceType) ? location.ResourceType : type;
            var name = Path.GetFileNameWithoutExtension(location.PrimaryKey);
            if (assetType == typeof(GameObject))
            {
                var prefab = new GameObject(name);
                Object.DontDestroyOnLoad(prefab);
                return prefab;
            }
            var asset = (Object)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(assetType);
            asset.name = name;
            return asset;
        }

        public static AsyncOperationHandle<GameObject> InstantiateAsync(IResourceLocation location, Transform? parent = null) =>
            Run(async state =>
            {
                var prefab = (GameObject)await Load(location, typeof(GameObject), state);
                var instance = Object.Instantiate(prefab, parent);
                Object.DestroyImmediate(prefab);
                return instance;
            });

        public static void Release<TObject>(AsyncOperationHandle<TObject> handle) => Release((AsyncOperationHandle)handle);

        public static void Release(AsyncOperationHandle handle)
        {
            if (!handle.IsValid())
                throw new InvalidOperationException("Attempting to release an invalid handle.");
            handle.State.Released = true;
            handle.State.Cancellation.Cancel();
        }

        /// <summary>
        /// Empties the bundle cache folder.
        /// </summary>
        public static AsyncOperationHandle<bool> CleanBundleCache(IEnumerable<string>? catalogsIds = null) =>
            Run(state =>
            {
                // catalogsIds is ignored and the whole cache folder is deleted, whereas Unity's
                // CleanBundleCache only removes cached bundles that the given, or the currently
                // loaded, catalogs no longer reference.
                if (Directory.Exists(CacheFolder))
                    Directory.Delete(CacheFolder, recursive: true);
                return Task.FromResult(true);
            });
    }
}
