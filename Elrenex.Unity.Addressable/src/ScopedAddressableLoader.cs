using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Elrenex.Unity.AsyncOperations;
using Elrenex.Unity.Core.Utils;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.AddressableAssets.ResourceLocators;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;

namespace Elrenex.Unity.Addressable
{
    /// <summary>
    /// Singleton component that resolves scoped keys to content catalogs, loads each catalog once
    /// per URL, and downloads dependencies before loading or instantiating assets. Every public
    /// load method waits for Start to finish first.
    /// </summary>
    public class ScopedAddressableLoader : SingletonMonoBehaviour<ScopedAddressableLoader>
    {
        [SerializeField] private ScopedAddressableLoaderConfig config;

        /// <summary>
        /// Keyed by catalog URL. Handles stay held here until Cleanup releases them, so a catalog
        /// is loaded at most once per URL while its handle is valid.
        /// </summary>
        private Dictionary<string, AsyncOperationHandle<IResourceLocator>> loadedCatalogs = new();
        private List<IRegistryResolver> resolvers = new();
        /// <summary>
        /// Completed only at the end of Start. Public loads await it, so calls made before
        /// initialization queue up instead of running with an empty resolver list.
        /// </summary>
        private TaskCompletionSource<bool> initCompletionSource = new();
        
        /// <summary>
        /// async void because Unity calls Start itself. An exception here goes unobserved and
        /// leaves initCompletionSource incomplete, so every pending load would wait forever.
        /// </summary>
        private async void Start()
        {
            await Addressables.InitializeAsync().Task;
            Debug.Log("Addressables initialized");

            // Config resolvers are registered only after Addressables is initialized, and they
            // come before any resolver registered later at runtime.
            config.GetRegistryResolvers().ForEach(RegisterResolver);
            initCompletionSource.TrySetResult(true);
        }

        /// <summary>
        /// Register a resolver dynamically. Resolvers are called in registration order.
        /// </summary>
        public void RegisterResolver(IRegistryResolver resolver)
        {
            if (resolver == null)
            {
                Debug.LogError("Resolver cannot be null");
                return;
            }

            // Duplicates are rejected by reference or Equals, so the same resolver is never asked
            // twice per lookup.
            if (resolvers.Contains(resolver))
            {
                Debug.LogWarning("Resolver already registered, skipping duplicate registration");
                return;
            }

            resolvers.Add(resolver);
            Debug.Log($"Resolver registered: {resolver.GetType().Name}");
        }

        /// <summary>
        /// Unregister a resolver
        /// </summary>
        public void UnregisterResolver(IRegistryResolver resolver)
        {
            if (resolver == null)
            {
                return;
            }

            if (resolvers.Remove(resolver))
            {
                Debug.Log($"Resolver unregistered: {resolver.GetType().Name}");
            }
        }

        /// <summary>
        /// Loads and caches the catalog at catalogUrl. A cached handle whose task still completes
        /// is reused. A faulted one is released, dropped, and reloaded. Load failures are logged
        /// and rethrown.
        /// </summary>
        async Task LoadCatalogAsync(string catalogUrl)
        {
            if (string.IsNullOrEmpty(catalogUrl))
            {
                Debug.LogError("Catalog URL cannot be null or empty");
                return;
            }

            // Check if catalog is already loaded and valid
            if (loadedCatalogs.TryGetValue(catalogUrl, out var existingHandle))
            {
                // An invalid cached handle falls through to a fresh load, which overwrites the
                // dictionary entry.
                if (existingHandle.IsValid())
                {
                    try
                    {
                        await existingHandle.Task;
                        Debug.Log($"Catalog already loaded: {catalogUrl}");
                        return;
                    }
                    catch (System.Exception ex)
                    {
                        // Catalog handle is invalid, release and reload
                        Debug.LogWarning($"Cached catalog validation failed: {catalogUrl} - {ex.Message}. Reloading...");
                        if (existingHandle.IsValid())
                        {
                            Addressables.Release(existingHandle);
                        }
                        loadedCatalogs.Remove(catalogUrl);
                    }
                }
            }

            // Load catalog
            try
            {
                var handle = Addressables.LoadContentCatalogAsync(catalogUrl);
                // Stored before the wait, so a second load of the same URL meanwhile awaits this
                // handle instead of loading the catalog again.
                loadedCatalogs[catalogUrl] = handle;
                await handle.Task;
                // The handle's task completes without throwing when the load fails, so a failed
                // load is dropped, released and thrown here, leaving no entry behind.
                if (handle.Status != AsyncOperationStatus.Succeeded)
                {
                    var error = handle.OperationException ?? new Exception($"Catalog load failed: {catalogUrl}");
                    loadedCatalogs.Remove(catalogUrl);
                    Addressables.Release(handle);
                    throw error;
                }
                Debug.Log($"Catalog loaded successfully: {catalogUrl}");
            }
            catch (System.Exception ex)
            {
                Debug.LogError($"Failed to load catalog: {catalogUrl} - {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// Asks the resolvers in registration order and stops at the first that answers. It returns
        /// false both when there are no resolvers and when none match, so the caller falls back to
        /// prefetching.
        /// </summary>
        bool TryResolveCatalogUrl(ScopedKey scopedKey, out string catalogUrl)
        {
            catalogUrl = null;

            if (scopedKey == null)
            {
                Debug.LogError("ScopedKey cannot be null");
                return false;
            }

            if (resolvers.Count == 0)
            {
                Debug.LogError("No resolvers registered");
                return false;
            }

            // Try each resolver in order until one succeeds
            foreach (var resolver in resolvers)
            {
                if (resolver.TryResolve(scopedKey, out catalogUrl))
                {
                    Debug.Log($"Catalog URL resolved from cache using {resolver.GetType().Name}: {catalogUrl}");
                    return true;
                }
            }

            Debug.Log($"Catalog URL not found in cache for scoped key: {scopedKey.FullKey}. Will prefetch from server.");
            return false;
        }

        /// <summary>
        /// Returns null rather than throwing when no URL is found through either path. Load errors
        /// from LoadCatalogAsync still propagate.
        /// </summary>
        async Task<IResourceLocator> EnsureCatalogLoadedAsync(ScopedKey scopedKey)
        {
            if (scopedKey == null)
            {
                Debug.LogError("ScopedKey cannot be null");
                return null;
            }

            // Try to resolve from cache first
            if (!TryResolveCatalogUrl(scopedKey, out var catalogUrl))
            {
                // Cache miss, prefetch from server using resolvers that support prefetching
                Debug.Log($"Prefetching catalog URL from server for package: {scopedKey.GetPackageIdentifier()}");
                // Prefetch gets the package identifier, including the version when present, not
                // the full key with the asset path.
                catalogUrl = await TryPrefetchFromResolverAsync(scopedKey.GetPackageIdentifier());

                if (string.IsNullOrEmpty(catalogUrl))
                {
                    Debug.LogError($"Failed to resolve catalog URL for scoped key: {scopedKey.FullKey}. No resolver with PrefetchAsync support found or prefetch failed.");
                    return null;
                }

                Debug.Log($"Catalog URL prefetched successfully: {scopedKey.GetPackageIdentifier()} -> {catalogUrl}");
            }

            return await EnsureCatalogLoadedAsync(catalogUrl);
        }

        /// <summary>
        /// Resolvers are awaited one after another. The first non-empty URL wins, and later
        /// resolvers are never called once one succeeds.
        /// </summary>
        async Task<string> TryPrefetchFromResolverAsync(string packageIdentifier)
        {
            foreach (var resolver in resolvers)
            {
                var result = await resolver.PrefetchAsync(packageIdentifier);
                if (!string.IsNullOrEmpty(result))
                {
                    return result;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the catalog's locator only when the cached handle is valid and Succeeded. Any
        /// other state is logged and gives null.
        /// </summary>
        async Task<IResourceLocator> EnsureCatalogLoadedAsync(string catalogUrl)
        {
            // Ensure catalog is loaded
            if (!loadedCatalogs.TryGetValue(catalogUrl, out var handle) || !handle.IsValid())
            {
                await LoadCatalogAsync(catalogUrl);
            }
            else
            {
                // Verify the handle is still valid
                try
                {
                    await handle.Task;
                }
                catch (System.Exception ex)
                {
                    // Handle is invalid (e.g., AsyncOperationHandle<IResourceLocator> was released)
                    // Reload the catalog
                    Debug.LogWarning($"Cached catalog validation failed: {catalogUrl} - {ex.Message}. Reloading...");
                    await LoadCatalogAsync(catalogUrl);
                }
            }

            // Get resource locator from catalog
            if (loadedCatalogs.TryGetValue(catalogUrl, out handle) && handle.IsValid() && 
                handle.Status == AsyncOperationStatus.Succeeded)
            {
                return handle.Result;
            }

            Debug.LogError($"Failed to get resource locator for catalog: {catalogUrl}");
            return null;
        }

        /// <summary>
        /// Only the first matching location is used. Other locations for the same name and type are
        /// ignored.
        /// </summary>
        bool TryLocateAsset(IResourceLocator locator, string assetName, Type type, out IResourceLocation location)
        {
            location = null;

            if (locator == null)
            {
                Debug.LogError("Resource locator cannot be null");
                return false;
            }

            // Locate asset
            if (!locator.Locate(assetName, type, out var locations) || locations == null || locations.Count == 0)
            {
                Debug.LogError($"Asset '{assetName}' not found in catalog locator");
                return false;
            }

            location = locations[0];
            return true;
        }

        async Task<IResourceLocation> ResolveResourceLocationAsync(ScopedKey scopedKey, Type type)
        {
            var locator = await EnsureCatalogLoadedAsync(scopedKey);
            if (locator == null)
            {
                return null;
            }

            if (!TryLocateAsset(locator, scopedKey.AssetName, type, out var resourceLocation))
            {
                return null;
            }

            return resourceLocation;
        }

        /// <summary>
        /// Only fetches the asset's bundles into the local cache and loads nothing. Resolution
        /// failures return silently, with no exception.
        /// </summary>
        public async Task DownloadAssetAsync(ScopedKey scopedKey,
            IProgress<float> progress = null,
            CancellationToken cancellationToken = default)
        {
            await initCompletionSource.Task;

            // UnityEngine.Object matches any asset type, so the key is located whatever the
            // asset's concrete type.
            var resourceLocation = await ResolveResourceLocationAsync(scopedKey, typeof(UnityEngine.Object));
            if (resourceLocation == null)
            {
                return;
            }

            // Download dependencies
            await DownloadDependenciesAsync(scopedKey, resourceLocation, progress, cancellationToken);
        }

        /// <summary>
        /// Reports progress from 0 to 1. Cancellation is checked once per polled frame, and the
        /// download handle is released on every exit path, including cancellation and failure.
        /// </summary>
        private async Task DownloadDependenciesAsync(ScopedKey scopedKey, IResourceLocation resourceLocation, IProgress<float> progress, CancellationToken cancellationToken)
        {
            // Get download size
            var locationList = new List<IResourceLocation> { resourceLocation };
            var sizeHandle = Addressables.GetDownloadSizeAsync(locationList);
            long downloadSize = await sizeHandle.Task;
            // Released right away because only the size value is needed.
            Addressables.Release(sizeHandle);

            // If no dependencies, just report 100%
            if (downloadSize <= 0)
            {
                progress?.Report(1.0f);
                return;
            }

            // Report starting progress
            progress?.Report(0.0f);

            // Download dependencies with progress monitoring
            var downloadHandle = Addressables.DownloadDependenciesAsync(locationList, autoReleaseHandle: false);

            try
            {
                // Poll progress while downloading
                while (!downloadHandle.IsDone)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    progress?.Report(downloadHandle.GetDownloadStatus().Percent);

                    // Small delay to avoid tight loop
                    await Task.Yield();
                }

                // Check for errors
                if (downloadHandle.Status == AsyncOperationStatus.Failed)
                {
                    throw new Exception($"Failed to download dependencies for '{scopedKey.AssetName}': {downloadHandle.OperationException?.Message}", downloadHandle.OperationException);
                }

                // Report completion
                progress?.Report(1.0f);
            }
            finally
            {
                // Release download handle if not auto-released
                if (downloadHandle.IsValid())
                {
                    Addressables.Release(downloadHandle);
                }
            }
        }

        /// <summary>
        /// Asynchronously loads an asset from the same AssetBundle as the prefab into memory with optional progress and cancellation support.
        /// Automatically downloads all dependencies (materials, textures, etc.) if they don't exist locally,
        /// then loads the asset from memory (local cache).
        /// </summary>
        /// <typeparam name="TObject">The type of the asset to load, must inherit from UnityEngine.Object.</typeparam>
        /// <param name="scopedKey">The scoped key to identify the prefab, formatted as "@organization/package@version#asset" (e.g., "@example-org/asset-bundle-aaa-animation@1.0.0#Assets/PrefabAAA/prefabAnimation.prefab") or "@organization/package#asset".</param>
        /// <param name="progress">Optional progress reporter that reports values between 0.0f and 1.0f for the download progress.</param>
        /// <param name="cancellationToken">A token to observe for cancellation requests.</param>
        /// <returns>
        /// A LoadAssetResult&lt;TObject&gt; containing:
        /// - Result: The loaded asset of the specified type
        /// - Handle: The AsyncOperationHandle that must be disposed after use
        /// Returns null if the catalog or asset could not be located.
        /// Always use the result within a using statement to ensure proper cleanup.
        /// </returns>
        /// <exception cref="OperationCanceledException">Thrown when the operation is cancelled via the cancellation token.</exception>
        /// <example>
        /// <code>
        /// using (var result = await LoadAssetAsync&lt;Material&gt;("@example-org/asset-bundle-aaa-animation@1.0.0#Assets/PrefabAAA/materialBaseColor.mat", progress, cancellationToken))
        /// {
        ///     if (result.Result != null)
        ///     {
        ///         renderer.material = result.Result;
        ///     }
        /// }
        /// </code>
        /// </example>
        public async Task<LoadAssetResult<TObject>> LoadAssetAsync<TObject>(
            ScopedKey scopedKey,
            IProgress<float> progress = null,
            CancellationToken cancellationToken = default)
            where TObject : UnityEngine.Object
        {
            await initCompletionSource.Task;

            var resourceLocation = await ResolveResourceLocationAsync(scopedKey, typeof(TObject));
            if (resourceLocation == null)
            {
                return null;
            }
            
            // Download dependencies
            await DownloadDependenciesAsync(scopedKey, resourceLocation, progress, cancellationToken);
            
            // Load asset from memory
            var loadHandle = Addressables.LoadAssetAsync<TObject>(resourceLocation);

            try
            {
                // On success, the handle's ownership passes to LoadAssetResult, and the caller
                // must dispose it. On failure or cancellation, it is released here before
                // rethrowing.
                var loadedAsset = await loadHandle.AsTask<TObject>(null, cancellationToken);
                return new LoadAssetResult<TObject>(loadedAsset, loadHandle);
            }
            catch
            {
                if (loadHandle.IsValid())
                {
                    Addressables.Release(loadHandle);
                }
                throw;
            }
        }

        public async Task<LoadAssetResult<TObject>> LoadAssetAsync<TObject>(
            string scopedKey,
            IProgress<float> progress = null,
            CancellationToken cancellationToken = default)
            where TObject : UnityEngine.Object
        {
            // Throws ScopedKeyParseException on a malformed key instead of returning null.
            var parsedKey = ScopedKeyParser.ParseScopedKey(scopedKey);
            return await LoadAssetAsync<TObject>(parsedKey, progress, cancellationToken);
        }

        /// <summary>
        /// Asynchronously loads and instantiates an asset from the same AssetBundle as the prefab with optional progress and cancellation support.
        /// Automatically downloads all dependencies (materials, textures, etc.) if they don't exist locally,
        /// then loads and instantiates from memory (local cache).
        /// </summary>
        /// <param name="scopedKey">The scoped key to identify the prefab, formatted as "@organization/package@version#asset" (e.g., "@example-org/asset-bundle-aaa-animation@1.0.0#Assets/PrefabAAA/prefabAnimation.prefab").</param>
        /// <param name="parent">Optional parent transform to instantiate the prefab as a child of.</param>
        /// <param name="progress">Optional progress reporter that reports values between 0.0f and 1.0f.</param>
        /// <param name="cancellationToken">A token to observe for cancellation requests.</param>
        /// <returns>A task representing the async operation, with a result of the instantiated GameObject, or null if the catalog or asset could not be located.</returns>
        /// <exception cref="OperationCanceledException">Thrown when the operation is cancelled via the cancellation token.</exception>
        public async Task<GameObject> InstantiateAsync(
            ScopedKey scopedKey,
            Transform parent = null,
            IProgress<float> progress = null,
            CancellationToken cancellationToken = default)
        {
            await initCompletionSource.Task;

            var resourceLocation = await ResolveResourceLocationAsync(scopedKey, typeof(GameObject));
            if (resourceLocation == null)
            {
                return null;
            }
            
            // Download dependencies
            await DownloadDependenciesAsync(scopedKey, resourceLocation, progress, cancellationToken);
            
            // Instantiate asset (from memory)
            var instantiateHandle = Addressables.InstantiateAsync(resourceLocation, parent);

            // On success the handle is not kept here, so tracking the instance is left to
            // Addressables and the returned GameObject. On cancellation it is released here.
            try
            {
                return await instantiateHandle.AsTask<GameObject>(null, cancellationToken);
            }
            catch
            {
                if (instantiateHandle.IsValid())
                {
                    Addressables.Release(instantiateHandle);
                }
                throw;
            }
        }

        /// <summary>
        /// Asynchronously instantiates a prefab by scoped key string directly.
        /// </summary>
        public async Task<GameObject> InstantiateAsync(
            string scopedKey,
            Transform parent = null,
            IProgress<float> progress = null,
            CancellationToken cancellationToken = default)
        {
            var parsedKey = ScopedKeyParser.ParseScopedKey(scopedKey);
            return await InstantiateAsync(parsedKey, parent, progress, cancellationToken);
        }

        /// <summary>
        /// Parse a scoped key string into its components.
        /// </summary>
        public ScopedKey ParseScopedKey(string scopedKey)
        {
            return ScopedKeyParser.ParseScopedKey(scopedKey);
        }

        /// <summary>
        /// Try to parse a scoped key without throwing exceptions.
        /// </summary>
        public bool TryParseScopedKey(string scopedKey, out ScopedKey result)
        {
            return ScopedKeyParser.TryParseScopedKey(scopedKey, out result);
        }

        /// <summary>
        /// Validate if a string is a valid scoped key format.
        /// </summary>
        public bool IsValidScopedKey(string scopedKey)
        {
            return ScopedKeyParser.IsValidScopedKey(scopedKey);
        }

        /// <summary>
        /// Cleanup all loaded catalogs and cached registries
        /// </summary>
        public void Cleanup()
        {
            foreach (var handle in loadedCatalogs.Values)
            {
                if (handle.IsValid())
                {
                    Addressables.Release(handle);
                }
            }
            loadedCatalogs.Clear();
            foreach (var resolver in resolvers)
            {
                resolver.ClearCache();
            }
            resolvers.Clear();
        }

        /// <summary>
        /// Clean bundle cache - ensures newly published asset revisions are properly downloaded
        /// </summary>
        public async void CleanBundleCache()
        {
            var handle = Addressables.CleanBundleCache((IEnumerable<string>)null);
            await handle.Task;
            Addressables.Release(handle);
        }
    }
}
