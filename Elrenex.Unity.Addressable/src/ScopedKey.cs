using System;

namespace Elrenex.Unity.Addressable
{
    /// <summary>
    /// Represents a parsed package scoped key with support for versioning.
    /// </summary>
    [Serializable]
    public class ScopedKey
    {
        /// <summary>
        /// The organization name (e.g., "example-org")
        /// </summary>
        public string Organization { get; set; }
        
        /// <summary>
        /// The package name (e.g., "asset-bundle-aaa-animation")
        /// </summary>
        public string PackageName { get; set; }
        
        /// <summary>
        /// The package version (e.g., "1.0.0") - null if not specified
        /// </summary>
        public string Version { get; set; }
        
        /// <summary>
        /// The asset name
        /// </summary>
        public string AssetName { get; set; }
        
        /// <summary>
        /// The full scoped key (e.g., "@example-org/asset-bundle-aaa-animation@1.0.0#Assets/Prefab.prefab")
        /// </summary>
        public string FullKey { get; set; }
        
        /// <summary>
        /// The package identifier (e.g., "@example-org/asset-bundle-aaa-animation" or "@example-org/asset-bundle-aaa-animation@1.0.0")
        /// </summary>
        public string PackageKey { get; set; }
        
        public string GetPackageIdentifier()
        {
            if (string.IsNullOrEmpty(Version))
            {
                return $"@{Organization}/{PackageName}";
            }
            return $"@{Organization}/{PackageName}@{Version}";
        }
        
        /// <summary>
        /// Relies on PackageKey having been set, as ParseScopedKey does. On a hand-built key, a
        /// null PackageKey gives "#" followed by the asset name.
        /// </summary>
        public string GetAssetPath()
        {
            return PackageKey + "#" + AssetName;
        }
        
        /// <summary>
        /// Version is optional and not checked here.
        /// </summary>
        public bool IsValid()
        {
            return !string.IsNullOrEmpty(Organization) && 
                   !string.IsNullOrEmpty(PackageName) && 
                   !string.IsNullOrEmpty(AssetName);
        }
        
        public override string ToString()
        {
            return FullKey;
        }
    }

    /// <summary>
    /// Represents just the package information (without asset).
    /// </summary>
    [Serializable]
    public class PackageInfo
    {
        /// <summary>
        /// The organization name (e.g., "example-org")
        /// </summary>
        public string Organization { get; set; }
        
        /// <summary>
        /// The package name (e.g., "asset-bundle-aaa-animation")
        /// </summary>
        public string PackageName { get; set; }
        
        /// <summary>
        /// The package version (e.g., "1.0.0") - null if not specified
        /// </summary>
        public string Version { get; set; }
        
        /// <summary>
        /// Gets the full package identifier including version if present.
        /// </summary>
        public string GetPackageIdentifier()
        {
            if (string.IsNullOrEmpty(Version))
            {
                return $"@{Organization}/{PackageName}";
            }
            return $"@{Organization}/{PackageName}@{Version}";
        }
        
        /// <summary>
        /// Version is not required, although ParsePackageKey always requires one.
        /// </summary>
        public bool IsValid()
        {
            return !string.IsNullOrEmpty(Organization) && 
                   !string.IsNullOrEmpty(PackageName);
        }
        
        public override string ToString()
        {
            return GetPackageIdentifier();
        }
    }

    /// <summary>
    /// Represents asset information with all components.
    /// </summary>
    [Serializable]
    public class AssetInfo
    {
        /// <summary>
        /// The asset name/path (e.g., "Assets/PrefabAAA/prefabAnimation.prefab")
        /// </summary>
        public string AssetName { get; set; }
        
        /// <summary>
        /// The package information.
        /// </summary>
        public PackageInfo Package { get; set; }
        
        /// <summary>
        /// Throws NullReferenceException when Package is null. Call IsValid first.
        /// </summary>
        public string GetScopedKey()
        {
            return $"{Package.GetPackageIdentifier()}#{AssetName}";
        }
        
        public bool IsValid()
        {
            return !string.IsNullOrEmpty(AssetName) && (Package?.IsValid() ?? false);
        }
        
        public override string ToString()
        {
            return GetScopedKey();
        }
    }
}
