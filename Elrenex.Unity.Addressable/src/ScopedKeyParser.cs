using System;
using System.Text.RegularExpressions;
using System.Linq;

namespace Elrenex.Unity.Addressable
{
    /// <summary>
    /// Exception thrown when scoped key parsing fails.
    /// </summary>
    public class ScopedKeyParseException : Exception
    {
        public string InvalidKey { get; }
        
        public ScopedKeyParseException(string invalidKey, string message) 
            : base(message)
        {
            InvalidKey = invalidKey;
        }
        
        public ScopedKeyParseException(string invalidKey, string message, Exception innerException) 
            : base(message, innerException)
        {
            InvalidKey = invalidKey;
        }
    }

    /// <summary>
    /// Utility class for parsing and validating asset scoped keys to extract organization, package, version, and asset name information.
    /// </summary>
    public static class ScopedKeyParser
    {
        // Regex pattern for matching scoped keys: @organization/package@version#asset or @organization/package#asset
        private static readonly Regex ScopedKeyPattern = new Regex(
            @"^@([^/]+)/([^@#]+)(?:@([^#]+))?#(.+)$", 
            RegexOptions.Compiled);

        // Pattern for package only: @organization/package@version
        private static readonly Regex PackagePattern = new Regex(
            @"^@([^/]+)/([^@]+)@(.+)$", 
            RegexOptions.Compiled);

        /// <summary>
        /// Parses a scoped key string and returns a ScopedKey object.
        /// </summary>
        /// <param name="scopedKey">The scoped key to parse (e.g., "@example-org/asset-bundle-aaa-animation@1.0.0#Assets/PrefabAAA/prefabAnimation.prefab" or "@example-org/asset-bundle-aaa-animation#Assets/PrefabAAA/prefabAnimation.prefab")</param>
        /// <returns>A ScopedKey object containing the parsed components</returns>
        /// <exception cref="ScopedKeyParseException">Thrown when the scoped key format is invalid</exception>
        public static ScopedKey ParseScopedKey(string scopedKey)
        {
            if (string.IsNullOrEmpty(scopedKey))
            {
                throw new ScopedKeyParseException(scopedKey, "Scoped key cannot be null or empty");
            }

            var match = ScopedKeyPattern.Match(scopedKey);
            if (!match.Success)
            {
                throw new ScopedKeyParseException(scopedKey, 
                    $"Invalid scoped key format. Expected: @organization/package@version#asset or @organization/package#asset, Got: {scopedKey}");
            }

            // The catch also wraps the IsValid exception thrown inside, so that failure surfaces
            // as an outer exception with the original as its inner exception.
            try
            {
                var versionGroup = match.Groups[3];
                // An absent version group gives null, not an empty string, so GetPackageIdentifier
                // leaves out the "@version" part.
                var version = versionGroup.Success ? versionGroup.Value : null;
                
                var result = new ScopedKey
                {
                    FullKey = scopedKey,
                    Organization = match.Groups[1].Value,
                    PackageName = match.Groups[2].Value,
                    Version = version,
                    AssetName = match.Groups[4].Value
                };
                
                // Computed once at parse time. Later edits to the properties do not update
                // PackageKey or FullKey.
                result.PackageKey = result.GetPackageIdentifier();

                // Validate that we have all required components
                if (!result.IsValid())
                {
                    throw new ScopedKeyParseException(scopedKey, 
                        "Parsed scoped key components are invalid");
                }

                return result;
            }
            catch (Exception ex)
            {
                throw new ScopedKeyParseException(scopedKey, 
                    $"Failed to parse scoped key", ex);
            }
        }

        /// <summary>
        /// Parses a package key (without asset) and returns PackageInfo.
        /// </summary>
        /// <param name="packageKey">The package key to parse (e.g., "@example-org/asset-bundle-aaa-animation@1.0.0")</param>
        /// <returns>A PackageInfo object containing the parsed components</returns>
        /// <exception cref="ScopedKeyParseException">Thrown when the package key format is invalid</exception>
        public static PackageInfo ParsePackageKey(string packageKey)
        {
            if (string.IsNullOrEmpty(packageKey))
            {
                throw new ScopedKeyParseException(packageKey, "Package key cannot be null or empty");
            }

            var match = PackagePattern.Match(packageKey);
            if (!match.Success)
            {
                throw new ScopedKeyParseException(packageKey, 
                    $"Invalid package key format. Expected: @organization/package@version, Got: {packageKey}");
            }

            try
            {
                var result = new PackageInfo
                {
                    Organization = match.Groups[1].Value,
                    PackageName = match.Groups[2].Value,
                    Version = match.Groups[3].Value
                };

                // Validate that we have all required components
                if (!result.IsValid())
                {
                    throw new ScopedKeyParseException(packageKey, 
                        "Parsed package key components are invalid");
                }

                return result;
            }
            catch (Exception ex)
            {
                throw new ScopedKeyParseException(packageKey, 
                    $"Failed to parse package key", ex);
            }
        }

        /// <summary>
        /// Extracts only the package information from a scoped key.
        /// Useful for registry lookups and catalog URL building.
        /// </summary>
        /// <param name="scopedKey">The scoped key to extract package info from (e.g., "@example-org/asset-bundle-aaa-animation@1.0.0#Assets/..." or "@example-org/asset-bundle-aaa-animation#Assets/...")</param>
        /// <returns>A PackageInfo object containing the package information</returns>
        public static PackageInfo ExtractPackageInfo(string scopedKey)
        {
            var parsedKey = ParseScopedKey(scopedKey);
            return new PackageInfo
            {
                Organization = parsedKey.Organization,
                PackageName = parsedKey.PackageName,
                Version = parsedKey.Version
            };
        }

        /// <summary>
        /// Validates if a string is a valid scoped key format.
        /// </summary>
        /// <param name="scopedKey">The string to validate</param>
        /// <returns>True if the string is a valid scoped key, false otherwise</returns>
        public static bool IsValidScopedKey(string scopedKey)
        {
            if (string.IsNullOrEmpty(scopedKey))
                return false;

            // A regex check only. It does not run the component validation that ParseScopedKey
            // does.
            return ScopedKeyPattern.IsMatch(scopedKey);
        }

        /// <summary>
        /// Validates if a string is a valid package key format (without asset).
        /// </summary>
        /// <param name="packageKey">The string to validate</param>
        /// <returns>True if the string is a valid package key, false otherwise</returns>
        public static bool IsValidPackageKey(string packageKey)
        {
            if (string.IsNullOrEmpty(packageKey))
                return false;

            return PackagePattern.IsMatch(packageKey);
        }

        /// <summary>
        /// Tries to parse a scoped key without throwing an exception.
        /// </summary>
        /// <param name="scopedKey">The scoped key to parse (e.g., "@example-org/asset-bundle-aaa-animation@1.0.0#Assets/..." or "@example-org/asset-bundle-aaa-animation#Assets/...")</param>
        /// <param name="result">The parsed result if successful, null if parsing failed</param>
        /// <returns>True if parsing was successful, false otherwise</returns>
        public static bool TryParseScopedKey(string scopedKey, out ScopedKey result)
        {
            result = null;
            try
            {
                result = ParseScopedKey(scopedKey);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Tries to parse a package key without throwing an exception.
        /// </summary>
        /// <param name="packageKey">The package key to parse (e.g., "@example-org/asset-bundle-aaa-animation@1.0.0")</param>
        /// <param name="result">The parsed result if successful, null if parsing failed</param>
        /// <returns>True if parsing was successful, false otherwise</returns>
        public static bool TryParsePackageKey(string packageKey, out PackageInfo result)
        {
            result = null;
            try
            {
                result = ParsePackageKey(packageKey);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Creates a scoped key from its components.
        /// </summary>
        /// <param name="organization">The organization name (e.g., "example-org")</param>
        /// <param name="packageName">The package name (e.g., "asset-bundle-aaa-animation")</param>
        /// <param name="assetName">The asset name (e.g., "Assets/PrefabAAA/prefabAnimation.prefab")</param>
        /// <param name="version">The version (optional, can be null)</param>
        /// <returns>A properly formatted scoped key string</returns>
        public static string CreateScopedKey(string organization, string packageName, string assetName, string version = null)
        {
            if (string.IsNullOrEmpty(organization) || string.IsNullOrEmpty(packageName) || string.IsNullOrEmpty(assetName))
            {
                throw new ArgumentException("Organization, packageName, and assetName must be non-empty");
            }

            if (string.IsNullOrEmpty(version))
            {
                return $"@{organization}/{packageName}#{assetName}";
            }
            else
            {
                return $"@{organization}/{packageName}@{version}#{assetName}";
            }
        }

        /// <summary>
        /// Creates a package key from its components.
        /// </summary>
        /// <param name="organization">The organization name (e.g., "example-org")</param>
        /// <param name="packageName">The package name (e.g., "asset-bundle-aaa-animation")</param>
        /// <param name="version">The version (e.g., "1.0.0")</param>
        /// <returns>A properly formatted package key string</returns>
        public static string CreatePackageKey(string organization, string packageName, string version)
        {
            if (string.IsNullOrEmpty(organization) || string.IsNullOrEmpty(packageName) || string.IsNullOrEmpty(version))
            {
                throw new ArgumentException("All components must be non-empty");
            }

            return $"@{organization}/{packageName}@{version}";
        }

    }
}
