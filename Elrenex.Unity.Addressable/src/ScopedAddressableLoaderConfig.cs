using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Elrenex.Unity.Addressable
{
    /// <summary>
    /// Asset that ScopedAddressableLoader's config field holds; the resolvers set on it are
    /// registered when the loader starts, in this order.
    /// </summary>
    public class ScopedAddressableLoaderConfig : ScriptableObject
    {
        [SerializeReference] private List<IRegistryResolver> registryResolvers = new();

        /// <summary>
        /// The configured resolvers, leaving out empty entries.
        /// </summary>
        public List<IRegistryResolver> GetRegistryResolvers()
        {
            return registryResolvers.Where(resolver => resolver != null).ToList();
        }
    }
}
