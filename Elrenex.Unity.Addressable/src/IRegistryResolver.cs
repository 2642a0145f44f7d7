using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Elrenex.Unity.Addressable
{
    /// <summary>
    /// Implementations are tried in order. TryResolve must be synchronous and cheap, because it
    /// runs before any network prefetch. Returning null or an empty string from PrefetchAsync
    /// passes the lookup on to the next resolver.
    /// </summary>
    public interface IRegistryResolver
    {
        /// <summary>
        /// Attempts to resolve a catalog URL from the scoped key.
        /// </summary>
        /// <param name="scopedKey">The scoped key to resolve</param>
        /// <param name="catalogUrl">The resolved catalog URL if successful</param>
        /// <returns>True if resolution was successful, false otherwise</returns>
        bool TryResolve(ScopedKey scopedKey, out string catalogUrl);
        
        /// <summary>
        /// Asynchronously prefetches and caches the catalog URL for a package identifier.
        /// Only resolvers that support prefetching will implement this.
        /// </summary>
        /// <param name="packageIdentifier">The package identifier (e.g., "@example-org/asset-bundle-aaa-animation@1.0.0")</param>
        /// <returns>A task that resolves to the catalog URL, or null if prefetching failed or is not supported</returns>
        Task<string> PrefetchAsync(string packageIdentifier);
        
        /// <summary>
        /// Clear any cached URLs or data
        /// </summary>
        void ClearCache();
    }
    
}
